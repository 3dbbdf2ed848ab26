/*
 * Passes file copy, move and property lookups to a remote disk API. Each method puts path fields
 * from the request body into a string dictionary, calls ApiHelper.CallStringApi with the matching
 * XSetting action, and returns that call's response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Helpers;
using Common.Models;
using Application.Core;
using Application.Interfaces;
using System.IO;
using System.IO.Compression;
using Domain.Models;

namespace Common.Services
{
    public partial class BasicService : IBasicService, IService
    {
        #region public void Method

        /// <summary>
        /// Sends Srcpath and Destpath under the keys srcpath and destpath. Move sends the same keys
        /// and differs only in the action it targets.
        /// </summary>
        public async Task<TResponse> Copy(TRequest request)
        {
            //文件转移
            return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.basic.copy, new Dictionary<string, string>
            {
                { "srcpath", request.Body.Srcpath },
                { "destpath", request.Body.Destpath }
            });
        }

        public async Task<TResponse> Move(TRequest request)
        {
            //文件转移
            return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.basic.move, new Dictionary<string, string>
            {
                { "srcpath", request.Body.Srcpath },
                { "destpath", request.Body.Destpath }
            });
        }

        public async Task<TResponse> GetProperty(TRequest request)
        {
            // The body's Href is sent as path, the only parameter this action gets.
            return await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.basic.getProperty, new Dictionary<string, string>
            {
                { "path", request.Body.Href }
            });
        }

        #endregion
    }
}
