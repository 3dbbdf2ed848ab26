/*
 * Fetches history for a target by passing the request to the history service's Get call and
 * returning that response unchanged, with no logging.
 */
using Application;
using Application.Core;
using Common.Models;
using Common.Services;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// 履歴取得バッチ
    /// </summary>
    [Autofac]
    public sealed class HistoryGetCommand : IHistoryGetCommand
    {
        /// <summary>
        /// 対象の履歴を取得
        /// </summary>
        /// <param name="request">リクエスト情報</param>
        public async Task<TResponse> Execute(TRequest request)
        {
            // The history service is resolved from the shared provider on every call.
            var service = ServiceProvider.Instance.Get<IHistoryService>();
            var response = await service.Get(request);

            return response;
        }
    }
}
