/*
 * Logs the request, then hands it unchanged to the operation service's list call and returns the
 * service response without inspecting or altering it.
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
    /// 操作履歴一覧取得バッチ
    /// </summary>
    [Autofac]
    public sealed class GetOpeHisListCommand : IGetOpeHisListCommand
    {
        /// <summary>
        /// 操作履歴一覧を取得
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        public async Task<TResponse> Execute(TRequest req)
        {
            // The request is written through its ToString, so what the log shows depends on how
            // TRequest formats itself.
            LoggerHelper.Info(string.Format("Params: req=[ {0} ]", req));

            // 操作履歴一覧情報取得
            var service = ServiceProvider.Instance.Get<IOperationService>();
            var response = await service.GetOpeList(req);

            return response;
        }
    }
}
