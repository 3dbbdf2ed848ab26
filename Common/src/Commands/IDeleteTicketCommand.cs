using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// リンクチケット削除バッチ
    /// </summary>
    public interface IDeleteTicketCommand
    {
        /// <summary>
        /// リンクチケット削除
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        Task<TResponse> Execute(TRequest req);
    }
}
