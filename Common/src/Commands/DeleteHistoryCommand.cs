using System.Threading.Tasks;
using Common.Contracts;
using Common.Models;
using Common.Services;

namespace Common.Commands
{
    using Application;
    using Application.Core;

    [Autofac]
    public sealed class DeleteHistoryCommand : IDeleteHistoryCommand
    {
        public async Task<TResponse> Execute(TRequest request)
        {
            // Delegated without logging; the request reaches DelHistory unchanged.
            var service = ServiceProvider.Instance.Get<IHistoryService>();

            var response = await service.DelHistory(request);

            return response;
        }
    }
}
