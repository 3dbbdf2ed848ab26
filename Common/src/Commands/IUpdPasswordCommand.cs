using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// パスワード変更バッチ
    /// </summary>
    public interface IUpdPasswordCommand
    {
        /// <summary>
        /// パスワードを変更
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        Task<TResponse> Execute(TRequest req);
    }
}
