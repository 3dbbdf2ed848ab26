using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// ブックマーク情報削除Batch
    /// </summary>
    public interface IDelBookmarkCommand
    {
        /// <summary>
        /// ブックマーク情報を削除
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(TRequest req);
    }
}
