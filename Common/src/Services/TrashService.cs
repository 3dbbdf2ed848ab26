using Application.Core;
using Application.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Helpers;
using Common.Models;

namespace Common.Services
{
    /// <summary>
    /// The server's trash: list, delete for good and restore to the original folder, each item
    /// named by its href in the trash list.
    /// </summary>
    [Autofac(true)]
    public class TrashService : ITrashService, IService
    {
        public async Task<TResponse> GetDelList(TRequest request)
        {
            LoggerHelper.Info("*");
            return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.trash.getList, new Dictionary<string, string>());
        }

        public async Task<TResponse> CompDel(TRequest request)
        {
            LoggerHelper.Info("*");
            return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.trash.compDel, new Dictionary<string, string> { { "path", request.Body.Href } });
        }

        public async Task<TResponse> Restore(TRequest request)
        {
            LoggerHelper.Info("*");
            return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.trash.restore, new Dictionary<string, string> { { "path", request.Body.Href } });
        }
    }
}
