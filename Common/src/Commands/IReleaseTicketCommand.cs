using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// リンクチケット解除バッチ
    /// </summary>
    public interface IReleaseTicketCommand
    {
        /// <summary>
        /// リンクチケットを解除
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(TRequest req);
    }
}
