using Application.Core;
using Application.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Helpers;
using Common.Models;

namespace Common.Services
{
    /// <summary>
    /// The account's operation log; each entry carries its Operation code.
    /// </summary>
    [Autofac(true)]
    public class OperationService : IOperationService, IService
    {
        public async Task<TResponse> GetOpeList(TRequest request)
        {
            LoggerHelper.Info("*");
            return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.operation.getList, new Dictionary<string, string>());
        }
    }
}
