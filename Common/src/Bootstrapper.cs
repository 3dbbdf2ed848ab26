/*
 * Initializes the common layer once, under a lock: it reads the embedded JSON resources into
 * XSetting, picks the data folder, builds the service container over a SQLite database inside it,
 * then loads the current account and the stored settings. Later calls find the container already
 * built and return false. Settings of account 0 are read first, then those of the current account,
 * so the account's value wins for a key that both hold.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using Application;
using Application.Infrastructure.SQLiter;
using Common.Models;
using Common.Services;
using Domain.Helpers;
using Domain.Models;
using I18NPortable;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Common
{
    /// <summary>
    /// Starts the common part once per process: settings, data folders, database, services and
    /// the current account with its stored settings.
    /// </summary>
    public static class Bootstrapper
    {
        /// <summary>
        /// The server origin written in api.json; the DISK_SERVER setting replaces it.
        /// </summary>
        private const string DEFAULT_SERVER = "http://127.0.0.1:5080";

        private static readonly object _lock = new object();

        /// <summary>
        /// Returns false, changing nothing, when the process was already initialized.
        /// </summary>
        public static bool Initialize(Config config)
        {
            lock (_lock)
            {
                // IsBuilt is the once-only guard; testing it inside the lock keeps two threads
                // from both building.
                if (ServiceProvider.Instance.IsBuilt) return false;

                var server = Environment.GetEnvironmentVariable("DISK_SERVER");
                // When DISK_SERVER is set, each occurrence of the default origin in the raw JSON
                // text is replaced before parsing, with any trailing slashes trimmed from the new
                // value first.
                XSetting.Api = ReadResource<ExpandoObject>("api.json", json => string.IsNullOrEmpty(server) ? json : json.Replace(DEFAULT_SERVER, server.TrimEnd('/')));
                XSetting.All[SettingKey.APP] = ReadResource<ExpandoObject>("app.json");
                XSetting.Strings = new I18N(ReadResource<Dictionary<string, string>>("strings.json"));

                // An empty DISK_DATA_PATH counts as unset; the fallback joins LocalApplicationData
                // with the brand id from app.json, which is why app.json has to be read before
                // this step.
                XSetting.DataPath = Environment.GetEnvironmentVariable("DISK_DATA_PATH") is string dataPath && dataPath.Length > 0
                    ? dataPath
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), (string)XSetting.All[SettingKey.APP].Brand.Id);
                XSetting.TempPath = Path.Combine(XSetting.DataPath, "temp");
                XSetting.ThumbnailPath = Path.Combine(XSetting.DataPath, "thumbnail");
                XSetting.IconPath = Path.Combine(XSetting.DataPath, "icon");
                // Creating temp also creates DataPath, since CreateDirectory makes every missing
                // parent; the thumbnail and icon folders are not created here.
                Directory.CreateDirectory(XSetting.TempPath);

                // SQLiter opens or creates data.db3 inside the data folder, which the previous
                // step made sure exists.
                ServiceProvider.Instance.Build(new[] { typeof(Bootstrapper).Assembly, typeof(ServiceProvider).Assembly },
                    new SQLiter(Path.Combine(XSetting.DataPath, "data.db3")));

                var sqlite = ServiceProvider.Instance.Get<ISqliteService>();
                // Result waits synchronously for the query, so the accounts are loaded before the
                // method goes on.
                List<Account> accounts = sqlite.GetAllAccounts(new TRequest()).Result.Body.Accounts;
                // Only a row with IsCurrent equal to 1 counts; when there is none, config keeps
                // the current-account values the caller passed in.
                var current = accounts.FirstOrDefault(a => a.IsCurrent == 1);
                if (current != null)
                {
                    config.CurrentAccount = current.Name;
                    config.CurrentPassword = current.Password;
                    config.CurrentId = current.Id;
                }
                XSetting.Config = config;

                // Distinct avoids reading account 0 twice: CurrentId 0 gives just {0}, while
                // CurrentId 5 gives {0, 5}.
                foreach (var accountId in new[] { 0, config.CurrentId }.Distinct())
                {
                    var request = new TRequest();
                    request.Body.AccountId = accountId;
                    foreach (Setting setting in sqlite.GetSettings(request).Result.Body)
                    {
                        // The SettingDictionary setter adds or replaces, so a duplicate key never
                        // throws.
                        XSetting.Cst[setting.Key] = setting.Value;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Reads a manifest resource of this assembly as JSON, optionally rewriting the text first;
        /// ExpandoObjectConverter turns nested objects into ExpandoObjects so callers can read them
        /// dynamically.
        /// </summary>
        private static T ReadResource<T>(string name, Func<string, string> edit = null)
        {
            using (var reader = new StreamReader(typeof(Bootstrapper).Assembly.GetManifestResourceStream(name)))
            {
                var json = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<T>(edit == null ? json : edit(json), new ExpandoObjectConverter());
            }
        }
    }
}
