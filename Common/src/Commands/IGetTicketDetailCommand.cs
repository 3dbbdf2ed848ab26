using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// リンクチケット詳細情報取得バッチ
    /// </summary>
    public interface IGetTicketDetailCommand
    {
        /// <summary>
        /// リンクチケット詳細を取得
        /// </summary>
        /// <param name="href">リンクチケットのリンク先</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(string href);
    }
}
