/*
 * Posts a registration to the notify service and turns the HTTP reply into a status code. The
 * endpoint is the configured base URL joined with the register action. The request body becomes
 * form fields, which the client from ApiHelper sends.
 */
using Application.Core;
using Application.Interfaces;
using Common.Helpers;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Common.Services
{
    [Autofac(true)]
    public class NotificationService : INotificationService, IService
    {
        public async Task<TResponse> Register(TRequest request)
        {
            LoggerHelper.Info("*");
            dynamic baseUrl = XSetting.Api.notify.baseUrl;
            dynamic action = XSetting.Api.notify.actions.basic.register;
            dynamic endpoint = baseUrl + action;
            // A null request Body throws here before any request is sent.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("oemid", request.Body.OemId.ToString());
            parameters.Add("user", request.Body.User.ToString());
            parameters.Add("dev", request.Body.Dev.ToString());
            parameters.Add("notify", request.Body.Notify.ToString());
            parameters.Add("dt", request.Body.Dt.ToString());
            using (var content = new FormUrlEncodedContent(parameters))
            {
                // String.Format turns the dynamic endpoint into a plain string for PostAsync.
                var response = await ApiHelper.GetClient().PostAsync(String.Format("{0}", endpoint), content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // A 200 reply without content or a request message is reported as OffLine
                    // rather than NG.
                    if (response.Content != null && response.RequestMessage != null)
                    {
                        var res = await response.Content.ReadAsStringAsync();
                        if (res.Contains("success "))
                        {
                            return new TResponse() { Code = Status.OK };
                        }
                        else
                        {
                            LoggerHelper.Error(String.Format("Response.Body={0}", res));
                        }
                    }
                    else
                    {
                        return new TResponse() { Code = Status.OffLine };
                    }
                }
            }
            // Reached for any non-200 status, and for a 200 body without the success marker, which
            // is logged first.
            return new TResponse() { Code = Status.NG };
        }
    }
}
