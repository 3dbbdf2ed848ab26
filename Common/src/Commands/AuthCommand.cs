using System.Threading.Tasks;
using Common.Contracts;
using Common.Helpers;
using Common.Models;
using Common.Services;

namespace Common.Commands
{
    using Application;
    using Application.Core;

    [Autofac]
    public sealed class AuthCommand : IAuthCommand
    {
        public async Task<TResponse> Execute(TRequest req)
        {
            // The request is logged before sign-in, so whatever its ToString yields reaches the
            // log.
            LoggerHelper.Info($"Params: req=[ {req} ]");
            var accountService = ServiceProvider.Instance.Get<IAccountService>();
            return await accountService.SignIn(req);
        }

    }
}
