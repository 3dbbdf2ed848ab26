using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// ゴミ箱一覧取得バッチ
    /// </summary>
    public interface IGetTrashListCommand
    {
        /// <summary>
        /// 削除済みテーブルから対象の項目のデータを取得
        /// </summary>
        /// <param name="request">リクエスト</param>
        Task<TResponse> Execute(TRequest request);
    }
}
