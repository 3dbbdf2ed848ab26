/*
 * Runs a file download in the background. Run keeps the context's cancellation source, queues
 * TaskExecutor on the thread pool and returns true at once. TaskExecutor waits for the download
 * and hands the response code to an optional OnCompleted callback. NotifyProgress forwards
 * progress to an optional UpdateProgress callback and reports cancellation. Both fields are per
 * run, so one instance serves one download at a time.
 */
using Application;
using Application.Infrastructure.ThreadPool;
using Application.Interfaces;
using Common.Helpers;
using System.Collections.Generic;
using System.Threading;

namespace Common.Tasks
{
    public class DownloadTask : IDownloadTask, IWork
    {
        private CancellationTokenSource _cancellationTokenSource;

        private dynamic _payload;

        public bool Run(dynamic context)
        {
            // Stored before queuing so the pool thread can read it in NotifyProgress and in the
            // cancellation log.
            _cancellationTokenSource = context.CTSource;

            ServiceProvider.Instance.Get<IThreadPool>().AddWorkItem(new WaitCallback(TaskExecutor), context); 
            return true;
        }

        private void TaskExecutor(dynamic context)
        {
            _payload = context.Payload;

            string source = _payload.Body.Href;
            long size = _payload.Body.Size;
            string timeStamp = _payload.Body.Timestamp;
            string local = _payload.Body.Local;

            // Log the cancellation together with the task payload
            var registration = _cancellationTokenSource.Token.Register(() => LoggerHelper.Info(string.Format("Task has been cancelled: Payload=[ {0} ]", _payload)));

            try
            { 
                // .Result blocks the pool thread until the download ends; a failure surfaces here
                // and skips OnCompleted.
                var response = DownloadHelper.DownloadFileRetry(source, size, timeStamp, local, NotifyProgress, 3).Result;
                // The body is checked as a dictionary because reading a missing member on a
                // dynamic object may throw.
                if (((IDictionary<string, object>)_payload.Body).ContainsKey("OnCompleted"))
                {
                    var callback = _payload.Body.OnCompleted;
                    if (callback != null)
                        callback.Invoke(response.Code);
                }
            }
            finally
            {
                // Disposing the registration stops a later cancel from logging a task that has
                // already ended.
                registration.Dispose();
            }
        }

        /// <summary>
        /// Reports downloading progress to the payload callback and tells whether the task was cancelled
        /// </summary>
        /// <param name="total">The total size.</param>
        /// <param name="current">The downloaded size.</param>
        private bool NotifyProgress(long total, long current)
        {
            if (((IDictionary<string, object>)_payload.Body).ContainsKey("UpdateProgress"))
            { 
                var callback = _payload.Body.UpdateProgress; 
                if (callback != null)
                    callback.Invoke(total, current);
            }
                
            return _cancellationTokenSource.IsCancellationRequested;
        }
    }
}
