/*
 * Account operations, each taking a TRequest and asynchronously returning a TResponse, like the
 * other service interfaces.
 */
using Application.Interfaces;
using Common.Models;
using System.Threading.Tasks;

namespace Common.Services
{
    public interface IAccountService : IService
    {
        Task<TResponse> SignIn(TRequest request);
        Task<TResponse> GetStorageInfo(TRequest request);
    }
}
