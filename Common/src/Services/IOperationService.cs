/*
 * Retrieves the list of operations asynchronously through the shared request and response types.
 */
using Application.Interfaces;
using Common.Models;
using System.Threading.Tasks;

namespace Common.Services
{
    public interface IOperationService : IService
    {
        Task<TResponse> GetOpeList(TRequest request);
    }
}
