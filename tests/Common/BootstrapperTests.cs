/*
 * Checks the state left by the shared test start-up: a database file with the expected tables,
 * loaded settings and strings, the temp path, and a registered service for every interface in the
 * command and service namespaces. It then calls Bootstrapper.Initialize a second time and expects
 * false, with the existing settings objects and device name left unchanged.
 */
using System;
using System.IO;
using System.Linq;
using Application;
using Common;
using Common.Commands;
using Common.Services;
using Domain.Helpers;
using Xunit;

namespace Tests.Common
{
    public class BootstrapperTests
    {
        [Fact]
        public void InitializeFillsSettingsCreatesTablesAndResolvesEveryCommandAndService()
        {
            var dataPath = Boot.DataPath;

            // The data folder read above is the base for both the database file checked here and
            // the temp path checked below.
            Assert.True(File.Exists(Path.Combine(dataPath, "data.db3")));
            var tables = ServiceProvider.Instance.Get<Application.Infrastructure.SQLiter.ISQLiter>().DBC()
                .Query<Name>("select name as Value from sqlite_master where type = 'table'").Select(n => n.Value).ToList();
            // Assert.Subset takes the superset first, so every listed table must be in the query
            // result, and extra tables are allowed.
            Assert.Subset(tables.ToHashSet(), new[] { "Account", "Setting", "Bookmark", "Backup", "SyncStatus", "ResumeInfo", "CacheInfo" }.ToHashSet());
            Assert.EndsWith("/diskapi/", (string)XSetting.Api.diskapi.baseUrl);
            Assert.False(string.IsNullOrEmpty((string)XSetting.All[SettingKey.APP].Brand.Name));
            Assert.NotEqual("common.text.ok", XSetting.Strings["common.text.ok"]);
            Assert.Equal(Path.Combine(dataPath, "temp"), XSetting.TempPath);

            // Every interface in the two namespaces is resolved by reflection, so an interface
            // added there fails this test until it is registered.
            var get = typeof(ServiceProvider).GetMethod(nameof(ServiceProvider.Get));
            var interfaces = typeof(Bootstrapper).Assembly.GetTypes().Where(t => t.IsInterface &&
                (t.Namespace == typeof(IAuthCommand).Namespace || t.Namespace == typeof(IBasicService).Namespace));
            foreach (var type in interfaces)
            {
                Assert.NotNull(get.MakeGenericMethod(type).Invoke(ServiceProvider.Instance, null));
            }

            var api = XSetting.Api;
            // A second Initialize with a new Config returns false and keeps the Api object and the
            // device name from the first run.
            Assert.False(Bootstrapper.Initialize(new Config()));
            Assert.Same(api, XSetting.Api);
            Assert.Equal("tests", XSetting.Config.DeviceName);
        }

        private class Name
        {
            public string Value { get; set; }
        }
    }
}
