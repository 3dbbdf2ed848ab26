using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// バックアップ取得Batch
    /// </summary>
    public interface IGetBackupsCommand
    {
        /// <summary>
        /// バックアップ情報を取得
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(TRequest req);
    }
}
