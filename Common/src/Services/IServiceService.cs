/*
 * Single asynchronous query for OEM info, via TRequest and TResponse.
 */
using Application.Interfaces;
using Common.Models;
using System.Threading.Tasks;

namespace Common.Services
{
    public interface IServiceService : IService
    {
        Task<TResponse> GetOemInfo(TRequest request);
    }
}
