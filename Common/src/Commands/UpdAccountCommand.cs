/*
 * Logs the request, then passes it to the SQLite service's UpdAccount call and returns that
 * response unchanged, with no check on its status.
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
    /// アカウント情報更新バッチ
    /// </summary>
    [Autofac]
    public sealed class UpdAccountCommand : IUpdAccountCommand
    {
        /// <summary>
        /// アカウント情報を更新
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        public async Task<TResponse> Execute(TRequest req)
        {
            // The request is written through its ToString, so its logged form depends on TRequest.
            LoggerHelper.Info(string.Format("Params: req=[ {0} ]", req));

            // アカウント情報で更新
            var service = ServiceProvider.Instance.Get<ISqliteService>();
            var response = await service.UpdAccount(req);

            return response;
        }
    }
}
