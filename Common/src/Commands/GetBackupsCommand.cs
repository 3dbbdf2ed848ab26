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
    public sealed class GetBackupsCommand : IGetBackupsCommand
    {
        public async Task<TResponse> Execute(TRequest req)
        {
            LoggerHelper.Info($"Params: req=[ {req} ]");
            // Uses IBackupService.GetList, whereas GetListCommand uses IBasicService.GetList.
            var backupService = ServiceProvider.Instance.Get<IBackupService>();
            var response = await backupService.GetList(req);

            return response;
        }
    }
}
