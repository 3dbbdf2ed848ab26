/*
 * Builds a parameter dictionary from the request body's Href and optional Mode, then sends it to
 * the configured basic list endpoint through ApiHelper and returns that call's result.
 */
using Application.Core;
using Application.Interfaces;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Models;
using Common.Helpers;
using Common.Services;

namespace Common.Services
{
    public partial class BasicService : IBasicService, IService
    {   
        public async Task<TResponse> GetList(TRequest request)
        {
            var parameter = new Dictionary<string, string>();
            parameter.Add("path", request.Body.Href);
            // Mode is added only when the body actually holds that key, so requests without it
            // send just the path.
            if (((IDictionary<string, object>)request.Body).ContainsKey("Mode")) parameter.Add("mode", request.Body.Mode);
            return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.basic.getList, parameter);
        }

    }
}
