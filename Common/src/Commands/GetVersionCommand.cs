/*
 * Logs the request, then asks the version service for version information and returns that
 * response without changing its status or body.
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
    /// バージョン取得バッチ
    /// </summary>
    [Autofac]
    public sealed class GetVersionCommand : IGetVersionCommand
    {
        /// <summary>
        /// バージョン情報取得
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        public async Task<TResponse> Execute(TRequest req)
        {
            // The request is formatted through its ToString, so the logged text depends on
            // TRequest.
            LoggerHelper.Info(string.Format("Params: req=[ {0} ]", req));

            // バージョン情報取得
            var service = ServiceProvider.Instance.Get<IVersionService>();
            var response = await service.GetVersion(req);

            return response;
        }
    }
}
