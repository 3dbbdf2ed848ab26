using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// アカウント情報取得Batch
    /// </summary>
    public interface IGetAccountsCommand
    {
        /// <summary>
        /// アカウント情報を実行
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(TRequest req);
    }
}
