/*
 * Fetches OEM information through a command resolved from the service provider and caches the
 * response in a static field. Extension listing and reset-password lookup both read that cached
 * response and give up on a non-OK status.
 */
using Application;
using Common.Commands;
using Common.Models;
using System;
using System.Threading.Tasks;

namespace Common.Helpers
{
    public class OemInfoHelper
    {
        private static TResponse _oemInfo;
        public static async Task<TResponse> GetOemInfo()
        {
            // A failed response is not kept, so the next call runs the command again; an OK
            // response is reused from then on.
            if (_oemInfo == null || Status.OK != _oemInfo.Code)
            {
                _oemInfo = await ServiceProvider.Instance.Get<IGetOemInfoCommand>().Execute(new TRequest());
            }
            return _oemInfo;
        }

        public static async Task<bool> GetExtensions(Action<string, string> onItem)
        {
            TResponse oemInfo = await GetOemInfo();
            if (Status.OK != oemInfo.Code)
            {
                // The callback is never invoked when the fetch failed.
                return false;
            }

            foreach (var item in oemInfo.Body.extensions)
            {
                onItem?.Invoke(item.title, item.url);
            }
            return true;
        }

        public static async Task<string> GetUrlResetPass()
        {
            TResponse oemInfo = await GetOemInfo();
            // Null covers both a failed fetch and a hidden reset link, so callers cannot tell them
            // apart.
            if (Status.OK != oemInfo.Code || !oemInfo.Body.showResetPassLink)
            {
                return null;
            }
            return oemInfo.Body.urlResetPass;
        }
    }
}
