/*
 * Core file and folder operations: listing, fetching, downloading, creating folders, uploading,
 * deleting, copying, moving and reading properties, each asynchronous with the shared TRequest and
 * TResponse types.
 */
using Application.Interfaces;
using Common.Models;
using System.Threading.Tasks;

namespace Common.Services
{
    public interface IBasicService : IService
    {
        Task<TResponse> GetList(TRequest request);
        Task<TResponse> Get(TRequest request);
        Task<TResponse> DownLoadExtension(TRequest request);
        Task<TResponse> Mkdir(TRequest request);
        Task<TResponse> UpLoad(TRequest request);
        Task<TResponse> UpLoadExtension(TRequest request);
        Task<TResponse> Delete(TRequest request);
        Task<TResponse> Copy(TRequest request);
        Task<TResponse> Move(TRequest request);

        Task<TResponse> GetProperty(TRequest request);
   }
}
