/*
 * Checks account credentials and reads storage information from a disk API whose endpoints come
 * from XSetting. SignIn posts an empty form with Basic credentials and maps the HTTP status onto a
 * Status code. GetStorageInfo goes through ApiHelper.CallStringApi and, on success, turns the JSON
 * text body into a dynamic object.
 */
using System.Text;
using Application.Core;
using Application.Interfaces;
using Common.Helpers;
using Common.Models;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Dynamic;
using Newtonsoft.Json.Converters;

namespace Common.Services
{
    [Autofac(true)]
    public class AccountService : IAccountService, IService
    {
        public async Task<TResponse> SignIn(TRequest request)
        {
            LoggerHelper.Info("*");

            string url = XSetting.Api.diskapi.baseUrl + XSetting.Api.diskapi.actions.account.getStorageInfo;
            using (var content = new FormUrlEncodedContent(new Dictionary<string, string>()))
            {
                var client = ApiHelper.GetClient();
                // Credentials are joined as "name:password", ASCII-encoded and Base64-encoded, so
                // name "a" and password "b" give "Basic YTpi".
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", System.Convert.ToBase64String(ASCIIEncoding.ASCII.GetBytes(string.Format("{0}:{1}", request.Body.Name, request.Body.Password))));
                var response = await client.PostAsync(url, content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // A 200 reply with no content or no request message is reported as OffLine
                    // rather than OK.
                    if (response.Content == null || response.RequestMessage == null)
                    {
                        return new TResponse() { Code = Status.OffLine };
                    }

                    return new TResponse() { Code = Status.OK};
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new TResponse() { Code = Status.Unauthorized };
                }
            }

            // Any status other than 200 or 401 ends here as NG.
            return new TResponse() { Code = Status.NG };
        }

        public async Task<TResponse> GetStorageInfo(TRequest request)
        {
            LoggerHelper.Info("*");

            var url = XSetting.Api.diskapi.actions.account.getStorageInfo;
            TResponse response = await ApiHelper.CallStringApi(url, new Dictionary<string, string>());

            if (Status.OK == response.Code)
            {
                // Body is replaced in place, from a JSON string to an ExpandoObject; on failure it
                // keeps whatever CallStringApi returned.
                response.Body = JsonConvert.DeserializeObject<ExpandoObject>(response.Body, new ExpandoObjectConverter());
                return response;
            }

            return response;
        }
    }
}
