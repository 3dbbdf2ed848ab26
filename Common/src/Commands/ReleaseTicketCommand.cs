/*
 * Logs the request, then passes it to the ticket service's Release call and returns that response
 * unchanged, with no check on its status.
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
    /// リンクチケット解除バッチ
    /// </summary>
    [Autofac]
    public sealed class ReleaseTicketCommand : IReleaseTicketCommand
    {
        /// <summary>
        /// リンクチケットを解除
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        public async Task<TResponse> Execute(TRequest req)
        {
            // The request's ToString decides what the log shows for this release.
            LoggerHelper.Info(string.Format("Params: req=[ {0} ]", req));

            // リンクチケット解除
            var service = ServiceProvider.Instance.Get<ITicketService>();
            var response = await service.Release(req);

            return response;
        }
    }
}
