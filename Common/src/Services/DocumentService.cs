/*
 * Fetches the privacy policy document over HTTP and turns the HTTP status into a TResponse code.
 * The response content becomes the body only when the reply is a usable 200.
 */
using System.Net;
using System.Threading.Tasks;
using Application.Core;
using Application.Interfaces;
using Common.Models;
using Common.Helpers;

namespace Common.Services
{
    /// <summary>
    ///  Service For Document
    /// </summary>
    [Autofac(true)]
    public class DocumentService : IDocumentService, IService
    {
        /// <summary>
        /// Get privacy policy
        /// </summary>
        public async Task<TResponse> GetPrivacypolicy()
        {
            // The URL is the configured disk API base address joined to the privacy policy path by
            // plain concatenation, so any separating slash must already be in the settings.
            string baseUrl = XSetting.Api.diskapi.baseUrl + XSetting.Api.diskapi.document.privacypolicy;
            var response = new TResponse();
            var httpResponse = await ApiHelper.GetClient().GetAsync(baseUrl);
            switch (httpResponse.StatusCode)
            {
                case HttpStatusCode.OK:
                    // A 200 reply that lacks content or its originating request is reported as
                    // OffLine rather than OK.
                    if (httpResponse.Content == null || httpResponse.RequestMessage == null)
                    {
                        response.Code = Status.OffLine;
                    }
                    else
                    {
                        response.Code = Status.OK;
                        response.Body = httpResponse.Content;
                    }
                    break;
                case HttpStatusCode.NotFound:
                    response.Code = Status.NotFound;
                    break;
                // Every status other than 200 and 404, including server errors, maps to NG, and
                // Body is not assigned.
                default:
                    response.Code = Status.NG;
                    break;
            }

            return response;
        }
    }
}
