using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// ファイルダウンロード実行Batchクラス
    /// </summary>
    public interface IGetCommand
    {
        /// <summary>
        /// ファイルをダウンロードを実行
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        /// <returns>TResponse</returns>
        Task<TResponse> Execute(TRequest req);
    }
}
