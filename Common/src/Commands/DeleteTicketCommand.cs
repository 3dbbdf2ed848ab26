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
    public sealed class DeleteTicketCommand : IDeleteTicketCommand
    {
        public async Task<TResponse> Execute(TRequest req)
        {
            // Logged before removal. Remove's response is returned without checks, and its
            // exceptions propagate.
            LoggerHelper.Info($"Params: req=[ {req} ]");
            var ticketService = ServiceProvider.Instance.Get<ITicketService>();
            var response = await ticketService.Remove(req);
            return response;
        }
    }
}
