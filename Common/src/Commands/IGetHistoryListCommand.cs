using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// 履歴取得バッチ(誰がログイン時)
    /// </summary>
    public interface IGetHistoryListCommand
    {
        /// <summary>
        /// 現時点の履歴取得
        /// </summary>
        /// <param name="href">URL</param>
        Task<TResponse> Execute(string href);
    }
}
