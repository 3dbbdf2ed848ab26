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
        /// the response. TRequest and TResponse are not declared here, so this partial class gets
        /// them elsewhere.
        /// </summary>
        async Task<TResponse> CallAPI(TRequest request)
        {
            dynamic json = await Common.Helpers.ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.basic.move,
                new Dictionary<string, string>()
                {
                    { "srcpath", request.Body.Srcpath },
                    { "destpath", request.Body.Destpath },
                });
            // The dynamic reply is converted to TResponse when it is returned. If its runtime type
            // does not fit, the await fails with a binder exception.
            return json;
        }
    }
}
