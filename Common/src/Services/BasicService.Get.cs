/*
 * Forwards a get call to the data API, sending the request body's Href as "path" and, only when
 * present, its Size as "cx".
 */
using Application.Core;
using Application.Interfaces;
using Common.Helpers;
using Common.Models;
using Domain.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Common.Services
{
    public partial class BasicService : IBasicService, IService
    {
        public async Task<TResponse> Get(TRequest request)
        {
            var data = new Dictionary<string, string>
            {
                { "path", request.Body.Href},
            };
            // The body is read as a string-keyed dictionary, so Size is read only if that key
            // exists; a body of any other type fails this cast.
            if (((IDictionary<string, object>)request.Body).ContainsKey("Size"))
            {
                data.Add("cx", request.Body.Size);
            }

            return await ApiHelper
                .CallDataApi(XSetting.Api.diskapi.actions.basic.get, data);
        }
    }
}
