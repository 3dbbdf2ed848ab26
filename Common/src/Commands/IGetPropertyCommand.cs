using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// プロパティ取得Batch
    /// </summary>
    public interface IGetPropertyCommand
    {
        /// <summary>
        /// 対象プロパティ情報を取得
        /// </summary>
        /// <param name="request">リクエスト情報</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(TRequest request);
    }
}
