/*
 * Fetches a backup item list from a remote disk API with an HTTP GET and maps the reply to a
 * TResponse status. An HTTP 200 reply whose JSON resultCode is 200 yields OK with the items. A 200
 * reply missing its content or request message yields OffLine, and every other outcome yields NG.
 */
using Application.Core;
using Application.Interfaces;
using Common.Helpers;
using Common.Models;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Common.Services
{
    [Autofac(true)]
    public class BackupService: IBackupService
    {
        public async Task<TResponse> GetList(TRequest request)
        {
            LoggerHelper.Info("*", 21);
            var baseUrl = XSetting.Api.diskapi.baseUrl;
            var action = XSetting.Api.diskapi.actions.backup.getList;
            // URL-encoding stops characters in path or model from splitting the query string; "a
            // b&c" becomes "a+b%26c".
            var endpoint = $"{baseUrl}{action}?path={System.Web.HttpUtility.UrlEncode(request.Body.path)}&model={System.Web.HttpUtility.UrlEncode(request.Body.model)}";
            var client = ApiHelper.GetClient();
            var response = await client.GetAsync(endpoint);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                if (response.Content is null || response.RequestMessage is null)
                {
                    return new TResponse { Code = Status.OffLine };
                }

                var res = await response.Content.ReadAsStringAsync();
                // The converter turns nested JSON objects into expandos, so body.resultCode and
                // body.response.items resolve at runtime, and a member that is absent throws.
                dynamic body = JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(res, new ExpandoObjectConverter());
                if (body.resultCode == 200)
                {
                    var result = new TResponse();
                    result.Code = Status.OK;
                    result.Body = body.response.items;
                    return result;
                }
                // A resultCode of 500 is only logged, and the method still falls through to NG.
                if (body.resultCode == 500)
                {
                    LoggerHelper.Error($"Response.Body={body.ToString()}");
                }
            }
            return new TResponse { Code = Status.NG };
        }
    }
}
