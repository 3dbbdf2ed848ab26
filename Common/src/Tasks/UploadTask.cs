/*
 * Uploads a local file in the background and reports progress and completion through optional
 * callbacks in the payload body. Run stores the context's cancellation source and queues
 * TaskExecutor on the shared thread pool. TaskExecutor stores the payload, then passes
 * NotifyProgress to UploadHelper, so both rely on fields set earlier.
 */
using Application.Infrastructure.ThreadPool;
using Application.Interfaces;
using Common.Helpers;
using Common.Models;
using System.Collections.Generic;
using System.Threading;

namespace Common.Tasks {
  public class UploadTask : IUploadTask, IWork {
    private CancellationTokenSource _cancellationTokenSource;
    private dynamic _payload;
    /// <summary>
    /// Returns true as soon as the work is queued; the upload result reaches the caller only
    /// through OnCompleted.
    /// </summary>
    public bool Run(dynamic context) {
      _cancellationTokenSource = context.CTSource;
      IThreadPool threadPool = Application.ServiceProvider.Instance.Get<IThreadPool>();
      threadPool.AddWorkItem(new WaitCallback(TaskExecutor), context);
      return true;
    }

    private void TaskExecutor(dynamic context) {
      // Get Payload
      _payload = context.Payload;
      string localPath = _payload.Body.Local;
      string url = _payload.Body.Href;

      // The name to upload under
      string alias = _payload.Body.Alias;

      // Configure cancellation
      CancellationTokenRegistration ctRegister = _cancellationTokenSource.Token.Register(() => {
        LoggerHelper.Info(string.Format("Task has been cancelled: Payload=[ {0} ]", _payload));
      });

      try {
        TResponse callbackResult = UploadHelper.UploadFileRetry(localPath, url, alias, NotifyProgress, 3);
        // Checking the key first avoids a runtime binder error, since dynamic access to an absent
        // member fails.
        if(((IDictionary<string, object>)_payload.Body).ContainsKey("OnCompleted")) {
          dynamic onCompleted = _payload.Body.OnCompleted;
          if(onCompleted != null) {
            onCompleted.Invoke(callbackResult.Code);
          }
        }
      }
      finally {
        // Ensure release resource.
        ctRegister.Dispose();
      }
    }

    private bool NotifyProgress(long total, long current) {
      if(((IDictionary<string, object>)_payload.Body).ContainsKey("UpdateProgress")) {
        dynamic progress = _payload.Body.UpdateProgress;
        if(progress != null) {
          progress.Invoke(total, current);
        }
      }

      // Returns true once cancellation is requested, handing that signal back to UploadHelper on
      // each progress report.
      return _cancellationTokenSource.IsCancellationRequested;
    }
  }
}
