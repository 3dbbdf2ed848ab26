using System.Threading.Tasks;
using Common.Contracts;
using Common.Models;
using Common.Services;

namespace Common.Commands
{
    using Application;
    using Application.Core;

    [Autofac]
    public sealed class CopyCommand : ICopyCommand
    {
        public async Task<TResponse> Execute(TRequest request)
        {
            // Resolved on each call, not stored in a field. The request reaches Copy unlogged.
            var service = ServiceProvider.Instance.Get<IBasicService>();

            var response = await service.Copy(request);

            return response;
        }
    }
}
