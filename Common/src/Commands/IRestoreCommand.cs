using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// 対象リソースを復元するバッチ
    /// </summary>
    public interface IRestoreCommand
    {
        /// <summary>
        /// 対象を復元実施
        /// </summary>
        /// <param name="request">リクエスト</param>
        Task<TResponse> Execute(TRequest request);
    }
}
