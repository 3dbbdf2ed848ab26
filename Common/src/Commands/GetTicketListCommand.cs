/*
 * Logs the request, then forwards it to the ticket service's list call and returns that response
 * as is, with no check on its status or body.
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
    /// リンクチケット一覧取得バッチ
    /// </summary>
    [Autofac]
    public sealed class GetTicketListCommand : IGetTicketListCommand
    {
        /// <summary>
        /// リンクチケット一覧を取得
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        public async Task<TResponse> Execute(TRequest req)
        {
            // What reaches the log depends on how TRequest renders itself through ToString.
            LoggerHelper.Info(string.Format("Params: req=[ {0} ]", req));

            // リンクチケット一覧情報
            var service = ServiceProvider.Instance.Get<ITicketService>();
            var response = await service.GetList(req);

            return response;
        }
    }
}
