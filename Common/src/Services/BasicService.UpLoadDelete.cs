using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Common.Helpers;
using Common.Models;
using Application.Interfaces;

namespace Common.Services {

    public partial class BasicService : IBasicService, IService {
        /// <summary>
        /// Sends a whole file (Body.Data, named Body.Name) to the folder Body.Path in one
        /// multipart request; 200 gives OK with the reply text, 401 Unauthorized, any other NG.
        /// </summary>
        public async Task<TResponse> UpLoad(TRequest request)
        {
            using (var content = new MultipartFormDataContent
            {
                { new StringContent(request.Body.Path), "path" },
                { new StringContent(XSetting.Config.DeviceName), "opesrc" },
                { new ByteArrayContent((byte[])request.Body.Data), "file", (string)request.Body.Name },
            })
            {
                var response = await ApiHelper.GetClient().PostAsync(XSetting.Api.diskapi.baseUrl + XSetting.Api.diskapi.actions.basic.upLoad, content);
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        return new TResponse { Code = Status.OK, Body = await response.Content.ReadAsStringAsync() };
                    case HttpStatusCode.Unauthorized:
                        return new TResponse { Code = Status.Unauthorized };
                    default:
                        return new TResponse { Code = Status.NG };
                }
            }
        }

        /// <summary>
        /// Moves the item at Body.Href to the server's trash.
        /// </summary>
        public async Task<TResponse> Delete(TRequest request)
        {
            return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.basic.delete, new Dictionary<string, string>
            {
                { "path", request.Body.Href }
            });
        }
    }
}
