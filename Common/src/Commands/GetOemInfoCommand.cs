/*
 * Logs a fixed marker, then passes the request to the service's OEM information call and returns
 * that response as is.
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
    /// OEM情報取得バッチ
    /// </summary>
    [Autofac]
    public sealed class GetOemInfoCommand : IGetOemInfoCommand
    {
        /// <summary>
        /// OEM情報と動画の場所
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        public async Task<TResponse> Execute(TRequest req)
        {
            // Only an asterisk is logged, so the request contents never reach the log here.
            LoggerHelper.Info("*");

            // サービスサービスを呼び出し
            var service = ServiceProvider.Instance.Get<IServiceService>();
            // The service is resolved from the shared provider on every call rather than held in a
            // field.
            var response = await service.GetOemInfo(req);

            return response;
        }
    }
}
