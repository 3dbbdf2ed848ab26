/*
 * Restores a deleted item by passing the request to the trash service's Restore call and returning
 * its response unchanged, without logging.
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
    /// 対象リソースを復元するバッチ
    /// </summary>
    [Autofac]
    public sealed class RestoreCommand : IRestoreCommand
    {
        /// <summary>
        /// 対象の項目を復元実施
        /// </summary>
        /// <param name="request">リクエスト</param>
        public async Task<TResponse> Execute(TRequest request)
        {
            // The trash service is resolved from the shared provider each time this runs.
            var response = await ServiceProvider.Instance.Get<ITrashService>().Restore(request);

            return response;
        }
    }
}
