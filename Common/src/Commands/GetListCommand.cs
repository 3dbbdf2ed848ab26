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
    public sealed class GetListCommand : IGetListCommand
    {
        public async Task<TResponse> Execute(TRequest request)
        {
            // No logging here. The request goes unchanged to IBasicService.GetList.
            var service = ServiceProvider.Instance.Get<IBasicService>();

            var response = await service.GetList(request);

            return response;
        }
    }
}
