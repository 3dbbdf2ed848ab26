/*
 * Ticket calls: listing, reading one ticket's detail, releasing and removing, each asynchronous
 * via TRequest and TResponse.
 */
using Application.Interfaces;
using Common.Models;
using System.Threading.Tasks;

namespace Common.Services
{
    public interface ITicketService : IService
    {
        Task<TResponse> GetList(TRequest request);
        Task<TResponse> Detail(TRequest request);
        Task<TResponse> Release(TRequest request);
        Task<TResponse> Remove(TRequest request);
    }
}
