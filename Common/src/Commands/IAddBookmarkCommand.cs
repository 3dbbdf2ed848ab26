using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// ブックマーク情報登録Batch
    /// </summary>
    public interface IAddBookmarkCommand
    {
        /// <summary>
        /// ブックマーク情報を登録
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(TRequest req);
    }
}
