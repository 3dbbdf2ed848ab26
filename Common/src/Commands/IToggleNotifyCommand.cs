using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// pushモードトグルバッチ(ON/OFF)
    /// </summary>
    public interface IToggleNotifyCommand
    {
        /// <summary>
        /// pushモードをON/OFF切替
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        Task<TResponse> Execute(TRequest req);
    }
}
