/*
 * Logs the request, then passes it to the account service's storage information call and returns
 * that response unchanged, whatever its status.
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
    /// ストレージ情報取得バッチ
    /// </summary>
    [Autofac]
    public sealed class GetStorageCommand : IGetStorageCommand
    {
        /// <summary>
        /// ストレージ情報を取得
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        public async Task<TResponse> Execute(TRequest req)
        {
            // Formatting uses the request's ToString, so the logged text depends on TRequest.
            LoggerHelper.Info(string.Format("Params: req=[ {0} ]", req));

            // ストレージ情報取得
            var service = ServiceProvider.Instance.Get<IAccountService>();
            var response = await service.GetStorageInfo(req);

            return response;
        }
    }
}
