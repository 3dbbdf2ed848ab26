using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// 対象名リスト取得バッチ
    /// </summary>
    public interface IGetNameListCommand
    {
        /// <summary>
        /// 指定したパスの直下の対象名リストを取得
        /// </summary>
        /// <param name="request">リクエスト情報</param>
        Task<TResponse> Execute(TRequest request);
    }
}
