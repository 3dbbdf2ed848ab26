/*
 * Both methods send the request body's Href as the only "path" parameter to a disk API action
 * through ApiHelper.CallStringApi and return its awaited response; they differ only in which
 * configured action, getProperty or mkdir, they call.
 */
using Application.Core;
using Application.Interfaces;
using Common.Helpers;
using Common.Models;
using I18NPortable;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.Services
{
    [Autofac(true)]
    public partial class BasicService : IBasicService, IService
    {
        public async Task<TResponse> getProperty(TRequest request)
        {
            // request.Body must not be null, or reading Href throws before any API call is made;
            // Mkdir has the same requirement.
            return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.basic.getProperty, new Dictionary<string, string>
            {
                { "path", request.Body.Href }
            });
        }
        public async Task<TResponse> Mkdir(TRequest request)
        {
            return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.basic.mkdir, new Dictionary<string, string>
            {
                { "path", request.Body.Href }
            });
        }
    }
}
