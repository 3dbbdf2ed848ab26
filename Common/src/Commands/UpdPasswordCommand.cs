/*
 * Logs the request, then passes it to the contract service's ChangePassword call and returns that
 * response unchanged, whatever its status.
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
    /// パスワード変更バッチ
    /// </summary>
    [Autofac]
    public sealed class UpdPasswordCommand : IUpdPasswordCommand
    {
        /// <summary>
        /// パスワードを変更
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        public async Task<TResponse> Execute(TRequest req)
        {
            // The whole request is formatted through its ToString, so every field that ToString
            // prints reaches the log.
            LoggerHelper.Info(string.Format("Params: req=[ {0} ]", req));

            // パスワード変更
            var service = ServiceProvider.Instance.Get<IContractService>();
            var response = await service.ChangePassword(req);

            return response;
        }
    }
}
