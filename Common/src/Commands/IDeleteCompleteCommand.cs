using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// 削除済みテーブルから項目を抹消するBatch
    /// </summary>
    public interface IDeleteCompleteCommand
    {
        /// <summary>
        /// 対象の項目を抹消実施
        /// </summary>
        /// <param name="request">リクエスト情報</param>
        Task<TResponse> Execute(TRequest request);
    }
}
