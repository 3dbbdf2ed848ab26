using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// 操作履歴一覧取得バッチ
    /// </summary>
    public interface IGetOpeHisListCommand
    {
        /// <summary>
        /// 指定されたパスの操作履歴を取得
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(TRequest req);
    }
}
