using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// 履歴取得バッチ
    /// </summary>
    public interface IHistoryGetCommand
    {
        /// <summary>
        /// 対象の履歴
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        Task<TResponse> Execute(TRequest req);
    }
}
