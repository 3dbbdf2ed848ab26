using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// 履歴復元バッチ
    /// </summary>
    public interface  IRewindHistoryCommand
    {
        /// <summary>
        /// 対象の履歴を復元
        /// </summary>
        /// <param name="request">リクエスト情報</param>
        Task<TResponse> Execute(TRequest request);
    }
}
