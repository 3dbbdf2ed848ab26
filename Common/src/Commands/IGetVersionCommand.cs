using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// バージョン取得バッチ
    /// </summary>
    public interface IGetVersionCommand
    {
        /// <summary>
        /// アプリケーションのバージョンを取得
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        Task<TResponse> Execute(TRequest req);
    }
}
