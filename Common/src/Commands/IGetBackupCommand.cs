using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// バックアップ取得バッチ(タスク登録)
    /// </summary>
    public interface IGetBackupCommand
    {
        /// <summary>
        /// バックアップ実施
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(TRequest req);
    }
}
