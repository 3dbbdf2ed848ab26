using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// アカウント情報削除Batch
    /// </summary>
    public interface IDelAccountCommand
    {
        /// <summary>
        /// アカウント情報を削除
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(TRequest req);
    }
}
