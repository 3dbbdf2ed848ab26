using System.Threading.Tasks;
using Common.Contracts;
using Common.Models;
using Common.Services;

namespace Common.Commands
{
    using Application;
    using Application.Core;
    using Common.Helpers;

    [Autofac]
    public sealed class CreateDirectoryCommand : ICreateDirectoryCommand
    {
        public async Task<TResponse> Execute(TRequest request)
        {
            // Logged first, so the entry appears even when Mkdir throws.
            LoggerHelper.Info($"Params: req=[ {request} ]");
            var service = ServiceProvider.Instance.Get<IBasicService>();

            // The response is returned without inspection.
            var response = await service.Mkdir(request);

            return response;
        }
    }
}
