/*
 * Rolls a target back through the history service by passing the request to RewHistory and
 * returning that response unchanged, with no logging or checks.
 */
using Application;
using Application.Core;
using Common.Models;
using Common.Services;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// 履歴復元バッチ
    /// </summary>
    [Autofac]
    public sealed class RewindHistoryCommand : IRewindHistoryCommand
    {
        /// <summary>
        /// 履歴を取得し、復元
        /// </summary>
        /// <param name="request">リクエスト情報</param>
        public async Task<TResponse> Execute(TRequest request)
        {
            // The history service is looked up from the shared provider on every call.
            var service = ServiceProvider.Instance.Get<IHistoryService>();
            var response = await service.RewHistory(request);

            return response;
        }
    }
}
