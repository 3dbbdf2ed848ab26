using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// バックアップ情報削除Batch
    /// </summary>
    public interface IDelBackupSettingCommand
    {
        /// <summary>
        /// バックアップ情報を削除
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(TRequest req);
    }
}
