/*
 * Fetches one link ticket's detail from only its link target. It wraps the href in a fresh request
 * and passes that to the ticket service, returning the service response unchanged.
 */
using Application;
using Application.Core;
using Common.Helpers;
using Common.Models;
using Common.Services;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// リンクチケット詳細情報取得
    /// </summary>
    [Autofac]
    public sealed class GetTicketDetailCommand : IGetTicketDetailCommand
    {
        /// <summary>
        /// リンクチケット詳細を取得
        /// </summary>
        /// <param name="href">リンクチケットのリンク先</param>
        public async Task<TResponse> Execute(string href)
        {
            // This line relies on the TRequest constructor creating Body; without it, the next
            // assignment would throw a null reference exception.
            var request = new TRequest();
            // Href is the only field set, so every other request field keeps its default value.
            request.Body.Href = href;

            var service = ServiceProvider.Instance.Get<ITicketService>();
            var response = await service.Detail(request);

            return response;
        }
    }
}
