/*
 * Plain settings holder with no logic: base URL, header-reset flag, optional message handler,
 * authentication method, and name, password and token values.
 */
using System.Net.Http;

namespace Application.Infrastructure.ApiPool
{
    public class ApiClientConfig
    {
        public string BaseUrl { get; set; }
        public bool ResetHeadersOnReuse { get; set; }
        public HttpMessageHandler MessageHandler { get; set; }
        public AuthMethod AuthMethod { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
    }
}
