/*
 * Runs a copy request on the thread pool. When the copy succeeds, it polls until the last file
 * under the source appears at the destination, then calls an optional completion callback. Run
 * stores the context's cancellation source and queues TaskExecutor, which builds the request and
 * calls the copy service. TaskExecutor then waits through WaitLastFileCopied, which uses
 * GetLastFilePath to follow the last entry of each directory listing downward. The shared
 * cancellation source both logs cancellation and ends the polling loop.
 */
using Application;
using Application.Infrastructure.ThreadPool;
using Application.Interfaces;
using Common.Helpers;
using Common.Models;
using Common.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Tasks
{
    public class CopyTask : ICopyTask, IWork
    {
        /// <summary>
        /// Pause between destination checks.
        /// </summary>
        private const int WAIT_COPY_INTERVAL = 5000; // [ms]

        private CancellationTokenSource _cancellationTokenSource;

        public bool Run(dynamic context)
        {
            _cancellationTokenSource = context.CTSource;
            // Returns true as soon as the work is queued, so the copy result reaches the caller
            // only through OnCompleted.
            ServiceProvider.Instance.Get<IThreadPool>().AddWorkItem(new WaitCallback(TaskExecutor), context);
            return true;
        }

        private void TaskExecutor(dynamic context)
        {
            dynamic payload = context.Payload;

            string srcPath = payload.Body.Srcpath;
            string destPath = payload.Body.Destpath;

            TRequest request = new TRequest();
            request.Body.Srcpath = srcPath;
            request.Body.Destpath = destPath;

            CancellationTokenRegistration registration = _cancellationTokenSource.Token.Register(() => 
            {
                LoggerHelper.Info(string.Format("Task has been cancelled: Payload=[ {0} ]", payload));
            });

            try
            {
                Task<TResponse> response = ServiceProvider.Instance.Get<IBasicService>().Copy(request);
                // Reading response.Result blocks this pool thread until the copy call finishes.
                if (Status.OK == response.Result.Code)
                {
                    WaitLastFileCopied(RemoteFile.FromHref(payload.Body.Srcpath as string), destPath).Wait();
                }

                // payload.Body is read as a dictionary so that a missing OnCompleted key is
                // skipped instead of throwing.
                if (((IDictionary<string, object>)payload.Body).ContainsKey("OnCompleted"))
                {
                    dynamic onCompleted = payload.Body.OnCompleted;
                    if (onCompleted != null)
                    {
                        onCompleted.Invoke(response.Result.Code);
                    }
                }
            }
            finally
            {
                // Disposing the registration keeps the cancellation log from firing after this
                // task has ended.
                registration.Dispose();
            }
        }

        private async Task WaitLastFileCopied(RemoteFile srcItem, string destPath)
        {
            // Swaps the source prefix for the destination, e.g. source /a, last file /a/x/y.txt,
            // destination /b gives /b/x/y.txt.
            string lastItemPath = destPath + (await GetLastFilePath(srcItem)).Substring(srcItem.Href.Length);
            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                RemoteFile lastItem = RemoteFile.FromHref(lastItemPath);
                // A null lookup counts as not found, so polling continues.
                if (!(lastItem?.IsNotFound ?? true))
                {
                    break;
                }

                // Cancelling the token ends the delay early and the loop test then ends the wait.
                try
                {
                    await Task.Delay(WAIT_COPY_INTERVAL, _cancellationTokenSource.Token);
                }
                catch (TaskCanceledException)
                {
                }
            }
        }

        private async Task<string> GetLastFilePath(RemoteFile srcItem)
        {
            if (!srcItem.IsDirectory)
            {
                return srcItem.Href;
            }

            RemoteFile lastItem = null;
            TResponse response = await CacheHelper.Default.GetList(srcItem, forced: true, callback: (list) => 
            {
                lastItem = list.LastOrDefault();
            });

            // Falls back to the directory itself when the listing fails or is empty.
            if (Status.OK != response.Code || null == lastItem)
            {
                return srcItem.Href;
            }

            return await GetLastFilePath(lastItem);
        }
    }
}
