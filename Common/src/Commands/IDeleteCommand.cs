using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// ファイルの削除実行Batchクラス
    /// </summary>
    public interface IDeleteCommand
    {
        /// <summary>
        /// ファイルの削除を実行
        /// </summary>
        /// <param name="request">リクエスト情報</param>
        Task<TResponse> Execute(TRequest request);
    }
}
