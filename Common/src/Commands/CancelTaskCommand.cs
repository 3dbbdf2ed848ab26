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
    public sealed class CancelTaskCommand : ICancelTaskCommand
    {
        public async Task<TResponse> Execute(TRequest req)
        {
            // Logged before the service is resolved, so the entry exists even if resolution or
            // cancellation throws.
            LoggerHelper.Info($"Params: req=[ {req} ]");
            var taskService = ServiceProvider.Instance.Get<ITaskService>();
            var response = await taskService.CancelTask(req);
            return response;
        }

    }
}
