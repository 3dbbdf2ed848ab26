using System.Threading.Tasks;
using Common.Contracts;
using Common.Models;
using Common.Services;

namespace Common.Commands
{
    using Application;
    using Application.Core;

    [Autofac]

    public sealed class AddBookmarkCommand : IAddBookmarkCommand
    {
        /// <summary>
        /// Passes the request unlogged to a service resolved at call time. Exceptions propagate.
        /// </summary>
        public async Task<TResponse> Execute(TRequest request)
        {
            var sqliteService = ServiceProvider.Instance.Get<ISqliteService>();
            var response = await sqliteService.AddBookmark(request);
            return response;
        }
    }
}
