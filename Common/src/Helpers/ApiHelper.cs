/*
 * Sends requests to the configured disk API and maps each reply to a TResponse. CallApi builds the
 * URL from the base address plus the action, adds the device name as "opesrc" and sends the
 * parameters as a POST form or a GET query string. CallStringApi and CallDataApi call it and, on
 * OK, read the HttpContent body as a string or a byte array. Every call goes through one lazily
 * created HttpClient that carries Basic credentials. Its RetryHandler retries a send that throws,
 * and once the retries run out it returns a made-up response instead.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Text;
using Common.Models;
using System.Net;

namespace Common.Helpers
{
    public static class ApiHelper
    {
        public const int DATA_BLOCK = 1024 * 512;
        private static HttpClient _httpClient;

        public static string UrlEncodeFromUnicode(string src)
        {
            // The text goes UTF-16 to UTF-8 and back to a string before URL-encoding. For
            // well-formed text that round trip returns src unchanged, so the output is the UTF-8
            // percent-encoding of src.
            return System.Web.HttpUtility.UrlEncode(Encoding.UTF8.GetString(Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(src))));
        }

        public static HttpClient GetClient()
        {
            // The client is created on first use and then reused. ResetAuth runs at creation so
            // the new client gets credentials right away.
            if (_httpClient == null)
            {
                _httpClient = new HttpClient(new RetryHandler())
                {
                    Timeout = Timeout.InfiniteTimeSpan
                };
                // Sends "Connection: close", so the server closes the connection after each
                // response.
                _httpClient.DefaultRequestHeaders.ConnectionClose = true;
                ResetAuth();
            }
            return _httpClient;
        }

        public static void ResetAuth()
        {
            // Does nothing before the client exists or when no account is set. In that case any
            // header already set stays in place.
            if (_httpClient != null && !string.IsNullOrEmpty(XSetting.Config.CurrentAccount))
            {
                // The header value is the Base64 form of the ASCII text "account:password".
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(XSetting.Config.CurrentAccount + ":" + XSetting.Config.CurrentPassword)));
            }
        }

        /// <summary>
        /// string用の戻り値でのAPIコールさせる
        /// </summary>
        public static async Task<TResponse> CallStringApi(dynamic action, Dictionary<string, string> parameter, bool isPost = true)
        {
            var result = await ApiHelper.CallApi(action, parameter, isPost);

            if (Status.OK == result.Code)
            {
                // Body is swapped from HttpContent to a string only on OK. On any other code it
                // stays as CallApi returned it.
                result.Body = await (result.Body as HttpContent).ReadAsStringAsync();
                LoggerHelper.Debug($"Call {action} Api Response:{result.Body}");
            }
            return result;
        }

        /// <summary>
        /// BLOB用の戻り値でのAPIコールさせる
        /// </summary>
        public static async Task<TResponse> CallDataApi(dynamic action, Dictionary<string, string> parameter, Boolean isPost = true)
        {
            var result = await ApiHelper.CallApi(action, parameter, isPost);
           
            if (Status.OK == result.Code)
            {
                result.Body = await (result.Body as HttpContent).ReadAsByteArrayAsync();
            }
            return result;
        }

        public static async Task<TResponse> CallApi(dynamic action, Dictionary<string, string> parameter, bool isPost = true)
        {
            string baseUrl = XSetting.Api.diskapi.baseUrl + action;
            // This changes the caller's dictionary. Dictionary.Add throws if "opesrc" is already
            // there, so the same dictionary cannot be passed in twice.
            parameter.Add("opesrc", XSetting.Config.DeviceName);

            HttpResponseMessage response;
            if (isPost)
            {
                using (var content = new FormUrlEncodedContent(parameter))
                {
                    response = await GetClient().PostAsync(baseUrl, content);
                }
            }
            else
            {
                // The parameters are never empty here because "opesrc" was just added, so
                // Aggregate does not throw. For example, {a:1, opesrc:PC} gives "?a=1&opesrc=PC".
                response = await GetClient().GetAsync(baseUrl + "?" + parameter.Select(x => x.Key + "=" + x.Value).Aggregate((s1, s2) => s1 + "&" + s2), HttpCompletionOption.ResponseHeadersRead);
            }

            // Only 200, 404 and 401 get their own codes. Every other status becomes NG.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // A reply with status OK but no content or no request message is reported as
                // OffLine, not OK.
                if (response.Content == null || response.RequestMessage == null)
                {
                    return new TResponse { Code = Status.OffLine };
                }
                else
                {
                    return new TResponse { Code = Status.OK, Body = response.Content };
                }
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return new TResponse { Code = Status.NotFound };
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                return new TResponse { Code = Status.Unauthorized };
            }
            else
            {
                return new TResponse { Code = Status.NG };
            }
        }

        private class RetryHandler : HttpClientHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var currentRetry = 0;

                while (true)
                {
                    try
                    {
                        return await base.SendAsync(request, cancellationToken);
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.TraceError($"Operation Exception: e={e.Message} : URI={request.RequestUri}");

                        // Attempts run at counts 0 through 6, so there are seven tries with six
                        // 3-second waits, about 18 seconds, before giving up.
                        if (currentRetry > 5)
                        {
                            // A WebException inner exception or an HttpRequestException is a
                            // connection failure. Anything else becomes a 500, which CallApi maps
                            // to NG.
                            if (typeof(WebException) == e.InnerException?.GetType() || typeof(HttpRequestException) == e.GetType())
                            {
                                // A default HttpResponseMessage has status 200 OK and no request
                                // message attached.
                                return new HttpResponseMessage();
                            }
                            else
                            {
                                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
                            }
                        }
                    }
                    await Task.Delay(3000);
                    currentRetry++;
                }
            }
        }
    }
}
