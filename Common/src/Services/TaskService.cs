/*
 * Cancels a running piece of work by its thread id. It gets the thread pool from the application's
 * service provider, finds the work and signals that work's cancellation token source on a
 * background task. That task's boolean outcome becomes an OK or NG response code.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Application.Core;
using Application.Infrastructure.ThreadPool;
using Application.Interfaces;

using Common.Helpers;
using Common.Models;

namespace Common.Services
{
    [Autofac(true)]
    public class TaskService : ITaskService, IService
    {
        public async Task<TResponse> CancelTask(TRequest request)
        {
            LoggerHelper.Info(string.Format("Params: request=[ {0} ]", request?.ToString()));

            var pool = Application.ServiceProvider.Instance.Get<IThreadPool>();

            var result = await Task.Run(delegate
            {
                try
                {
                    var work = pool.GetWork(request.Body.ThreadId);
                    // A missing entry still falls through to true, so an unknown or already
                    // finished id is answered with OK.
                    if (work != null)
                    {
                        CancellationTokenSource cancel = work.Context.CTSource;
                        // Cancel only raises the signal; the work stops only when its own code
                        // checks the token.
                        cancel.Cancel();
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelper.Error(string.Format("Params: execption=[ {0} ]", ex.Message));
                    // After an error, NG is returned only if the work is still registered; if it
                    // has gone, the cancel is treated as done and OK is returned.
                    if (pool.GetWork(request.Body.ThreadId) != null)
                    {
                        return false;
                    }
                }

                return true;
            }
            );

            if (result)
            {
                return new TResponse { Code = Status.OK };
            }
            else
            {
                return new TResponse { Code = Status.NG };
            }
        }
    }
}
