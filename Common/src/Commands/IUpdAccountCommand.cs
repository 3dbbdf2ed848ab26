using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// アカウント情報更新バッチ
    /// </summary>
    public interface IUpdAccountCommand
    {
        /// <summary>
        /// アカウント情報を更新
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        Task<TResponse> Execute(TRequest req);
    }
}
