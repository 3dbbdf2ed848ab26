using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// ファイルの移動実行Batchクラス
    /// </summary>
    public interface IMoveCommand
    {
        /// <summary>
        /// ファイルを移動を実行
        /// </summary>
        /// <param name="srcPath">移動元のパス</param>
        /// <param name="destPath">移動先のパス</param>
        /// <returns>TResponse</returns>
        [System.Obsolete("'Execute(TRequest)'を使用してください")]
        Task<TResponse> Execute(string srcPath, string destPath);

        /// <summary>
        /// ファイルを移動を実行
        /// </summary>
        /// <param name="request">リクエスト情報</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(TRequest request);
    }
}
