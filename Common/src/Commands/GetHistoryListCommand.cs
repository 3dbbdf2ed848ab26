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
    public sealed class GetHistoryListCommand : IGetHistoryListCommand
    {
        public async Task<TResponse> Execute(string href)
        {
            // Takes a bare href and builds the request itself.
            var request = new TRequest();
            // A new TRequest must already have a Body, or this line throws NullReferenceException.
            request.Body.Href = href;

            var service = ServiceProvider.Instance.Get<IHistoryService>();

            var response = await service.GetHistory(request);

            return response;
        }
    }
}
