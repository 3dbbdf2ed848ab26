/*
 * Downloads a file through the disk API's extension-download action, sending the request's Href
 * URL-encoded as the path. When a Key is supplied, it passes the key and an optional start
 * position to the general API call and checks that a successful reply is really a file. Without a
 * Key, it calls the string API and returns that result unchanged.
 */
using Application.Core;
using Application.Interfaces;
using Common.Helpers;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Common.Services
{
    public partial class BasicService : IBasicService, IService
    {
        public async Task<TResponse> DownLoadExtension(TRequest request)
        {
            var parameter = new Dictionary<String, String> { { "path", System.Web.HttpUtility.UrlEncode(request.Body.Href) } };

            // Body is cast to a dictionary so that a missing member can be tested for, rather than
            // read.
            if (((IDictionary<String, Object>)request.Body).ContainsKey("Key"))
            {
                parameter.Add("filekey", request.Body.Key);
                if (((IDictionary<String, Object>)request.Body).ContainsKey("Start"))
                {
                    parameter.Add("startposition", request.Body.Start);
                }
                TResponse response = await ApiHelper.CallApi(XSetting.Api.diskapi.actions.basic.downLoadExtension, parameter, false);
                if (Status.OK == response.Code)
                {
                    var content = response.Body as HttpContent;
                    // An OK reply without a Content-Disposition header is not a file, so it
                    // becomes NG carrying the reply's text, or null when Body is not HttpContent.
                    if (content?.Headers.ContentDisposition == null)
                    {
                        var result = new TResponse();
                        result.Code = Status.NG;
                        result.Body = content == null ? null : await content.ReadAsStringAsync();
                        return result;
                    }
                }
                return response;
            }
            else
            {
                return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.basic.downLoadExtension, parameter, false);
            }
        }
    }
}
