using System.Threading.Tasks;
using Common.Contracts;
using Common.Services;
using Common.Models;

namespace Common.Commands
{
    using Application;
    using Application.Core;
    using Common.Helpers;
    using Newtonsoft.Json;

    [Autofac]
    public sealed class AddBackupSettingCommand : IAddBackupSettingCommand
    {
        /// <summary>
        /// Unlike most commands here, nothing is logged. The request goes straight to the service.
        /// </summary>
        public async Task<TResponse> Execute(TRequest req)
        {
            var sqliteService = ServiceProvider.Instance.Get<ISqliteService>();
            // The result is returned as-is, without checks.
            var response = await sqliteService.AddBackupSetting(req);
            return response;
        }
    }
}
