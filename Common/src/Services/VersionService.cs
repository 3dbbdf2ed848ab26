/*
 * Asks the disk API for its version: logs, then calls the diskapi.actions.version.get endpoint
 * from api.json with no parameters and returns the response unchanged.
 */
using Application.Core;
using Application.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Helpers;
using Common.Models;

namespace Common.Services
{
    [Autofac(true)]
    public class VersionService : IVersionService, IService
    {
        public async Task<TResponse> GetVersion(TRequest request)
        {
            LoggerHelper.Info("*");
            return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.version.get, new Dictionary<string, string>());
        }
    }
}
