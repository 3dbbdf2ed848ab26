using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// リンクチケット一覧取得バッチ
    /// </summary>
    public interface IGetTicketListCommand
    {
        /// <summary>
        /// リンクチケットの一覧を取得
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(TRequest req);
    }
}
