using Application.Core;
using Application.Interfaces;
using Common.Helpers;
using Common.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Common.Services
{
    public partial class BasicService : IBasicService, IService
    {
        /// <summary>
        /// Asks the disk service to move the item at srcpath to destpath and returns its reply as
        /// the response.
        /// </summary>
        async Task<TResponse> CallAPI(TRequest request)
        {
            return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.basic.move,
                new Dictionary<string, string>()
                {
                    { "srcpath", request.Body.Srcpath },
                    { "destpath", request.Body.Destpath },
                });
        }
    }
}
