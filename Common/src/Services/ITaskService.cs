/*
 * Cancels a task; one asynchronous call over the shared request type.
 */
using Application.Interfaces;
using Common.Models;
using System.Threading.Tasks;

namespace Common.Services
{
    public interface ITaskService : IService
    {
        Task<TResponse> CancelTask(TRequest request);
    }
}
