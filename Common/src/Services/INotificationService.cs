/*
 * Notification registration, one asynchronous call taking the shared request type.
 */
using Application.Interfaces;
using Common.Models;
using System.Threading.Tasks;

namespace Common.Services
{
    public interface INotificationService : IService
    {
        Task<TResponse> Register(TRequest request);
    }
}
