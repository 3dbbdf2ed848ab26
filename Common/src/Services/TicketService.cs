/*
 * Turns dynamic request bodies into query-string dictionaries and sends them to the ticket actions
 * of the configured disk API through ApiHelper.CallStringApi. Each method logs a marker, builds
 * its own dictionary, awaits the call and returns the TResponse; the methods share no state. Only
 * Release reads the reply, unwrapping the first result item when the remote status and result code
 * both report success.
 */
using Application.Core;
using Application.Interfaces;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Common.Helpers;
using Common.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Common.Services
{
    [Autofac(true)]
    public class TicketService : ITicketService
    {
        public async Task<TResponse> GetList(TRequest request)
        {
            LoggerHelper.Info("*");
            // Parameterized
            var qs = new Dictionary<string, string>();
            // The body is treated as a dictionary so a key can be tested before its dynamic member
            // is read; absent optional fields are left out of the query.
            if (((IDictionary<string, Object>)request.Body).ContainsKey("Type")) qs.Add("type", request.Body.Type);
            // Offset is only sent together with Results, so an Offset given without Results is
            // dropped.
            if (((IDictionary<string, Object>)request.Body).ContainsKey("Results")) {
                qs.Add("results", request.Body.Results);
                if (((IDictionary<string, Object>)request.Body).ContainsKey("Offset")) qs.Add("offset", request.Body.Offset);
            }

            TResponse response = await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.ticket.getList, qs);
            
            return response;
        }

        public async Task<TResponse> Detail(TRequest request)
        {
            LoggerHelper.Info("*");
            // Parameterized
            var qs = new Dictionary<string, string>();
            // Href is read without a presence check, so the body must carry it.
            qs.Add("path", request.Body.Href);

            TResponse response = await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.ticket.detail, qs);
            return response;
        }

        public async Task<TResponse> Release(TRequest request)
        {
            LoggerHelper.Info("*");

            // Parameterized
            var qs = new Dictionary<string, string>();

            qs.Add("filePath", request.Body.FilePath);
            qs.Add("fileFolderFlag", request.Body.FileFolderFlag.ToString());

            // Null and empty values are both treated as absent and omitted.
            if (!String.IsNullOrEmpty(request.Body.AccessCode)) qs.Add("accessCode", request.Body.AccessCode);
            if (!String.IsNullOrEmpty(request.Body.AccessDateLimit)) qs.Add("accessDateLimit", request.Body.AccessDateLimit);


            // Unlike the fields above, AccessPassword is tested for presence before it is read.
            if (((IDictionary<string, dynamic>)request.Body).ContainsKey("AccessPassword") && !String.IsNullOrEmpty(request.Body.AccessPassword)) qs.Add("accessPassword", request.Body.AccessPassword);
            // A count limit is only sent for files; any other flag value sends shareKind instead.
            if (request.Body.FileFolderFlag == (int)NodeType.FILE)
            {
                if (!String.IsNullOrEmpty(request.Body.AccessCountLimit)) qs.Add("accessCountLimit", request.Body.AccessCountLimit);
            }
            else
            {
                if (!String.IsNullOrEmpty(request.Body.ShareKind)) qs.Add("shareKind", request.Body.ShareKind);
            }

            var response = await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.ticket.release, qs);
            
            if (response.Code == Status.OK)
            {
                // The reply text is parsed only when the call itself returned OK.
                dynamic result = JsonConvert.DeserializeObject<ExpandoObject>(response.Body, new ExpandoObjectConverter());
                // Both the nested status code 200 and result code 100 must match; for example,
                // status 200 with resultCode 101 falls to the error log.
                if (result.status.statusCode == 200 && result.resultCode == 100)
                {
                    TResponse output = new TResponse();
                    output.Code = Status.OK;
                    output.Body = result.resultDatas[0];
                    return output;
                }
                else
                {
                    LoggerHelper.Error(String.Format("Response.Body={0}", result.ToString()));
                }
            }
             // On a mismatch the raw response, still marked OK, is returned unchanged.
             return response;
        }

        public async Task<TResponse> Remove(TRequest request)
        {
            LoggerHelper.Info("*");
            // Parameterized
            var qs = new Dictionary<string, string>();

            // The ticket to remove is identified only by its access code.
            qs.Add("accessCode", request.Body.AccessCode);


            TResponse response = await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.ticket.remove, qs);

            return response;
        }

    }
}
