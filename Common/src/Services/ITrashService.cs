using Application.Interfaces;
using Common.Models;
using System.Threading.Tasks;

namespace Common.Services
{
    /// <summary>
    /// CompDel and Restore match TRS_TRUNCATE and TRS_RESTORE in Operation.
    /// </summary>
    public interface ITrashService : IService
    {
        Task<TResponse> GetDelList(TRequest request);
        Task<TResponse> CompDel(TRequest request);
        Task<TResponse> Restore(TRequest request);
    }
}
