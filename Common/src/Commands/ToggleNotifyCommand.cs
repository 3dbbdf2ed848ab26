/*
 * Logs the request, then passes it to the notification service's Register call and returns that
 * response unchanged. Any on or off choice must travel inside the request, because nothing here
 * reads it.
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
    /// pushモードトグルバッチ(ON/OFF)
    /// </summary>
    [Autofac]
    public sealed class ToggleNotifyCommand : IToggleNotifyCommand
    {
        /// <summary>
        /// pushモードをON/OFF切替
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        public async Task<TResponse> Execute(TRequest req)
        {
            // What is logged depends on how TRequest formats itself through ToString.
            LoggerHelper.Info(string.Format("Params: req=[ {0} ]", req));

            // Push通知登録
            var service = ServiceProvider.Instance.Get<INotificationService>();
            var response = await service.Register(req);

            return response;
        }
    }
}
