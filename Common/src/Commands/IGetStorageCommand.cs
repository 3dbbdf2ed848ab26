using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// ストレージ情報取得バッチ
    /// </summary>
    public interface IGetStorageCommand
    {
        /// <summary>
        /// ストレージ情報を取得
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(TRequest req);
    }
}
