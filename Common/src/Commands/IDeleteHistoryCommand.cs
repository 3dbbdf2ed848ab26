/*
 * Declares the asynchronous contract for a command that deletes history from a request.
 */
using Common.Models;
using System.Threading.Tasks;

namespace Common.Commands
{
    public interface IDeleteHistoryCommand
    {
        Task<TResponse> Execute(TRequest request);
    }
}
