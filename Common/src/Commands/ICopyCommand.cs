using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// ファイルのコピー実行Batchクラス
    /// </summary>
    public interface ICopyCommand
    {
        /// <summary>
        /// ファイルをコピーを実行
        /// </summary>
        /// <param name="request">リクエスト情報</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(TRequest request);
    }
}
