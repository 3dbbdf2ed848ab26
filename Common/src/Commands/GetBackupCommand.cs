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
    public sealed class GetBackupCommand : IGetBackupCommand
    {
        public async Task<TResponse> Execute(TRequest req)
        {
            LoggerHelper.Info($"Params: req=[ {req} ]");
            var service = ServiceProvider.Instance.Get<IBasicService>();

            // This is the same call as GetCommand makes: IBasicService.Get, not a backup-specific
            // service.
            var response = await service.Get(req);

            return response;
        }
    }
}
