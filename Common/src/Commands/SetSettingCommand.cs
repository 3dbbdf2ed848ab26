/*
 * Logs the request, then passes it to the SQLite service's UpdateSetting call and returns that
 * response without inspecting its status.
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
    /// 設定更新バッチ
    /// </summary>
    [Autofac]
    public sealed class SetSettingCommand : ISetSettingCommand
    {
        /// <summary>
        /// 設定情報を更新
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        public async Task<TResponse> Execute(TRequest req)
        {
            // What the log shows depends on how TRequest formats itself through ToString.
            LoggerHelper.Info(string.Format("Params: req=[ {0} ]", req));

            // 設定情報で更新
            var service = ServiceProvider.Instance.Get<ISqliteService>();
            var response = await service.UpdateSetting(req);

            return response;
        }
    }
}
