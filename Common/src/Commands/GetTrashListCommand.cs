/*
 * Fetches the trash listing by passing the request to the trash service's deleted-item list call
 * and returning its response unchanged, without logging.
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
    /// ゴミ箱一覧取得バッチ
    /// </summary>
    [Autofac]
    public sealed class GetTrashListCommand : IGetTrashListCommand
    {
        /// <summary>
        /// 削除済みテーブルからデータ取得
        /// </summary>
        /// <param name="request">リクエスト</param>
        public async Task<TResponse> Execute(TRequest request)
        {
            // The trash service is resolved from the shared provider on each call.
            var response = await ServiceProvider.Instance.Get<ITrashService>().GetDelList(request);

            return response;
        }
    }
}
