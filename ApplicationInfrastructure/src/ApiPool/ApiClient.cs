/*
 * Subclass of HttpClient whose GET and POST calls retry after any thrown exception, and whose
 * disposal only raises an event. Each call tries again after a fixed delay until a retry limit is
 * passed, then rethrows. A non-success status code is returned as a normal response, not retried.
 * Disposing the client, for example through using, raises OnDispose and leaves the client usable;
 * its resources are freed only when InternalDispose is called.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Application.Infrastructure.ApiPool
{
    public class ApiClient : HttpClient
    {
        /// <summary>
        /// The check is currentRetry &gt; retryCount, so a call makes up to five tries, counting 0
        /// through 4, before the exception escapes.
        /// </summary>
        private const int retryCount = 3;
        /// <summary>
        /// Wait in milliseconds between tries; five tries mean at most four waits, 12 seconds in
        /// all.
        /// </summary>
        private const int time2Wait = 3000;

        /// <summary>
        /// Raised from Dispose in place of releasing resources; the sender is this client.
        /// </summary>
        public EventHandler OnDispose;

        public ApiClient() : base()
        {

        }

        public ApiClient(HttpMessageHandler messageHandler)
            : base(messageHandler)
        { }

        public ApiClientState State { get; set; }

        /// <summary>
        /// base.Dispose is not called, so resources stay open after this runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            OnDispose?.Invoke(this, new EventArgs());
        }

        internal void InternalDispose()
        {
            // The base call skips the override above, so OnDispose is not raised a second time.
            base.Dispose(true);
        }

        /// <summary>
        /// Hides HttpClient.PostAsync and retries on any exception, waiting time2Wait ms between
        /// tries. The content is buffered first, so every try sends the same body.
        /// </summary>
        public async Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content)
        {
            var currentRetry = 0;
            if (content != null) await content.LoadIntoBufferAsync();

            for (; ; )
            {
                try
                {
                    return await base.PostAsync(requestUri, content);
                }
                catch (Exception e)
                {
                    Trace.TraceError(string.Format("Operation Exception: e={0} : URI={1}", e.Message, requestUri));

                    // Tested after tracing, so the final failure is logged before it is rethrown.
                    if (currentRetry > retryCount)
                        throw;
                }

                await Task.Delay(time2Wait);

                currentRetry++;
            }
        }

        /// <summary>
        /// Same loop as PostAsync; the completion option is passed on every try.
        /// </summary>
        public async Task<HttpResponseMessage> GetAsync(string requestUri, HttpCompletionOption completionOption)
        {
            var currentRetry = 0;

            for (; ; )
            {
                try
                {
                    return await base.GetAsync(requestUri, completionOption);
                }
                catch (Exception e)
                {
                    Trace.TraceError(string.Format("Operation Exception: e={0} : URI={1}", e.Message, requestUri));

                    if (currentRetry > retryCount)
                        throw;
                }

                await Task.Delay(time2Wait);

                currentRetry++;
            }
        }

        public async Task<HttpResponseMessage> GetAsync(string requestUri)
        {
            var currentRetry = 0;

            for (; ; )
            {
                try
                {
                    return await base.GetAsync(requestUri);
                }
                catch (Exception e)
                {
                    Trace.TraceError(string.Format("Operation Exception: e={0} : URI={1}", e.Message, requestUri));

                    if (currentRetry > retryCount)
                        throw;
                }

                await Task.Delay(time2Wait);

                currentRetry++;
            }
        }
    }
}
