using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// バックアップ情報取得Batch
    /// </summary>
    public interface IGetBackupSettingsCommand
    {
        /// <summary>
        /// バックアップ元情報を取得
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(TRequest req);
    }
}
