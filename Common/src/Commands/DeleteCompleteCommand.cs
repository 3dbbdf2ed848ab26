using System.Threading.Tasks;
using Common.Contracts;
using Common.Models;
using Common.Services;

namespace Common.Commands
{
    using Application;
    using Application.Core;

    [Autofac]
    public sealed class DeleteCompleteCommand : IDeleteCompleteCommand
    {
        public async Task<TResponse> Execute(TRequest request)
        {
            var service = ServiceProvider.Instance.Get<ITrashService>();

            // Goes to the trash service's CompDel, not IBasicService.Delete. Nothing is logged.
            var response = await service.CompDel(request);

            return response;
        }
    }
}
