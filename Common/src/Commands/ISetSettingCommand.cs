using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// 設定情報更新バッチ
    /// </summary>
    public interface ISetSettingCommand
    {
        /// <summary>
        /// 設定情報を更新
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        Task<TResponse> Execute(TRequest req);
    }
}
