using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// ファイル一覧取得バッチ
    /// </summary>
    public interface IGetListCommand
    {
        /// <summary>
        /// ファイルメタ情報を取得
        /// </summary>
        /// <param name="request">リクエスト情報</param>
        Task<TResponse> Execute(TRequest request);
    }
}
