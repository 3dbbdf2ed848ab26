/*
 * Forwards file-history requests to the disk API. Each method logs, then calls the endpoint found
 * under diskapi.actions.history in api.json, with parameters built from the request Body. Version
 * builds the path and version pair that get, delete and rewind all share. Get goes through
 * CallDataApi and the others through CallStringApi, so only Get returns the content as bytes.
 */
using Application.Core;
using Application.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Helpers;
using Common.Models;

namespace Common.Services
{
    /// <summary>
    /// Kept versions of a file (Body.Href); one version is named by Body.Version, and the number
    /// of versions kept by Body.Number.
    /// </summary>
    [Autofac(true)]
    public class HistoryService : IHistoryService, IService
    {
        public async Task<TResponse> GetHistory(TRequest request)
        {
            LoggerHelper.Info("*");
            // Only the path is sent, so the list covers every version kept for that one file.
            return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.history.getList, new Dictionary<string, string> { { "path", request.Body.Href } });
        }

        /// <summary>
        /// The content of one version, as bytes.
        /// </summary>
        public async Task<TResponse> Get(TRequest request)
        {
            LoggerHelper.Info("*");
            return await ApiHelper.CallDataApi(XSetting.Api.diskapi.actions.history.get, Version(request));
        }

        public async Task<TResponse> DelHistory(TRequest request)
        {
            LoggerHelper.Info("*");
            return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.history.delete, Version(request));
        }

        public async Task<TResponse> RewHistory(TRequest request)
        {
            LoggerHelper.Info("*");
            return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.history.rewind, Version(request));
        }

        public async Task<TResponse> GetHistoryNumber(TRequest request)
        {
            LoggerHelper.Info("*");
            // An empty parameter set: no file is named for this call.
            return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.history.getNumber, new Dictionary<string, string>());
        }

        public async Task<TResponse> ChangeHistoryNumber(TRequest request)
        {
            LoggerHelper.Info("*");
            // Number is sent as text through ToString, so 5 becomes "5"; Body.Number has to be set
            // for this call.
            return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.history.changeNumber, new Dictionary<string, string> { { "number", request.Body.Number.ToString() } });
        }

        private static Dictionary<string, string> Version(TRequest request)
        {
            // Version is turned into text the same way, e.g. 3 becomes "3", and goes with the
            // file's path.
            return new Dictionary<string, string> { { "path", request.Body.Href }, { "version", request.Body.Version.ToString() } };
        }
    }
}
