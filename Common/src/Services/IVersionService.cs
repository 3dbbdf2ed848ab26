/*
 * Fetches version information asynchronously through the shared request and response types.
 */
using Application.Interfaces;
using Common.Models;
using System.Threading.Tasks;

namespace Common.Services
{
    public interface IVersionService : IService
    {
        Task<TResponse> GetVersion(TRequest request);
    }
}
