using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// 該当タスクキャンセルバッチ
    /// </summary>
    public interface ICancelTaskCommand
    {
        /// <summary>
        /// タスクをキャンセル
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(TRequest req);
    }
}
