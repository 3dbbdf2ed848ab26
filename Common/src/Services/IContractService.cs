/*
 * Password change call, asynchronous, through the shared request and response types.
 */
using Application.Interfaces;
using Common.Models;
using System.Threading.Tasks;

namespace Common.Services
{
    public interface IContractService : IService
    {
        Task<TResponse> ChangePassword(TRequest request);
    }
}
