/*
 * Update history operations: listing, fetching, deleting and rewinding entries, plus reading and
 * changing the history count limit, each asynchronous over TRequest and TResponse.
 */
using Application.Interfaces;
using Common.Models;
using System.Threading.Tasks;

namespace Common.Services
{
    public interface IHistoryService : IService
    {
        Task<TResponse> GetHistory(TRequest request);
        Task<TResponse> Get(TRequest request);
        Task<TResponse> DelHistory(TRequest request);
        Task<TResponse> RewHistory(TRequest request);
        Task<TResponse> GetHistoryNumber(TRequest request);
        Task<TResponse> ChangeHistoryNumber(TRequest request);

    }
}
