/*
 * Fetches the privacy policy; unlike the other service calls, its one method takes no request.
 */
using Application.Interfaces;
using Common.Models;
using System.Threading.Tasks;

namespace Common.Services
{
    public interface IDocumentService : IService
    {
        Task<TResponse> GetPrivacypolicy();
    }
}
