using System.Threading.Tasks;
using Common.Contracts;
using Common.Helpers;
using Common.Models;
using Common.Services;
using Newtonsoft.Json;
using Application;
using Application.Core;

namespace Common.Commands
{
    [Autofac]
    public sealed class DelBackupSettingCommand : IDelBackupSettingCommand
    {
        public async Task<TResponse> Execute(TRequest req)
        {
            // Logging precedes the service lookup, so a failed deletion still leaves this entry.
            LoggerHelper.Info($"Params: req=[ {req} ]");
            var sqliteService = ServiceProvider.Instance.Get<ISqliteService>();
            // The result passes through unchanged.
            var response = await sqliteService.DelBackupSetting(req);
            return response;
        }

    }
}
