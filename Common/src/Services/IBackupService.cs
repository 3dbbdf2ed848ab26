/*
 * Backup contract with a single asynchronous list query over TRequest and TResponse.
 */
using Application.Interfaces;
using Common.Models;
using System.Threading.Tasks;

namespace Common.Services
{
    public interface IBackupService : IService
    {

        Task<TResponse> GetList(TRequest request);
    }
}
