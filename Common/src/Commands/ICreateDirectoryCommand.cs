using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// Directory作成Batch
    /// </summary>
    public interface ICreateDirectoryCommand
    {
        /// <summary>
        /// Directoryを作成
        /// </summary>
        /// <param name="request">リクエスト情報</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(TRequest request);
    }
}
