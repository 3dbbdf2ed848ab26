using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// OEM情報取得バッチ
    /// </summary>
    public interface IGetOemInfoCommand
    {
        /// <summary>
        /// OEM情報と動画の場所
        /// </summary>
        /// <param name="req">リクエスト情報</param>
        Task<TResponse> Execute(TRequest req);
    }
}
