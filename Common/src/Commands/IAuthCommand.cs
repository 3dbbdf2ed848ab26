/*
 * Declares the asynchronous contract for checking authentication information from a request.
 */
using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    //認証情報チェッククラス
    public interface IAuthCommand
    {
        Task<TResponse>Execute(TRequest req);
    }
}
