/*
 * Downloads a remote file to a local path in 64 KiB chunks, with resume support kept in SQLite for
 * files larger than one chunk. A fresh download takes two calls to the basic service: the first
 * returns JSON with a result code and a file key, and the second, sent with that key, streams the
 * content. A stored resume record supplies the key and offset, so the first call is skipped.
 * DownloadFileRetry wraps this and retries only when an exception escapes.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Common.Models;
using Common.Services;
using Domain.Models;
using Newtonsoft.Json.Linq;

namespace Common.Helpers
{
    static class DownloadHelper
    {
        /// <summary>
        /// One size serves three purposes: the read buffer, the interval between checkpoints and
        /// progress calls, and the threshold above which resume is used.
        /// </summary>
        const int READ_BUFFER_SIZE = 65536;

        public async static Task<TResponse> DownloadFileRetry(string href, long size, string dateModified, string target, Func<long, long, bool> notifyProgress, int retryCount)
        {
            TResponse response = null;

            // A returned response, even NG or NotFound, ends the loop; only thrown exceptions
            // retry. A retryCount of zero or less makes no attempt and yields NG.
            for (int retry = 0; retry < retryCount; retry++)
            {
                try
                {
                    response = await DownloadFile(href, size, dateModified, target, notifyProgress);
                    break;
                }
                catch (Exception e)
                {
                    LoggerHelper.Info("Exception occured:" + e.Message);

                    if (e.InnerException != null)
                    {
                        LoggerHelper.Info("Exception occured:" + e.InnerException.Message);
                    }
                }

                // This runs after every failed attempt, including the last one; success skips it
                // through the break.
                await Task.Delay(3000);
            }

            if (response == null)
            {
                response = new TResponse() { Code = Status.NG };
            }

            return response;
        }


        #region 断点续传逻辑

        public async static Task<TResponse> DownloadFile(string href, long size, string dateModified, string target, Func<long, long, bool> notifyProgress = null)
        {
            var apiRequest = new TRequest();
            apiRequest.Body.Href = href;

            TRequest resumeRequest = null;

            ISqliteService sqliteService = null;
            long position = 0;

            TResponse response;

            // Files of 64 KiB or less are never checkpointed and always restart from zero.
            if (READ_BUFFER_SIZE < size)
            {
                sqliteService = Application.ServiceProvider.Instance.Get<ISqliteService>();

                resumeRequest = new TRequest();
                resumeRequest.Body.AccountId = XSetting.Config.CurrentId;
                resumeRequest.Body.FilePath = href;
                resumeRequest.Body.Size = size;
                resumeRequest.Body.Target = target;
                // The modification time goes into the resume record, so a stored entry ties back
                // to this version of the remote file.
                resumeRequest.Body.UpdatedAt = DateTime.Parse(dateModified).Ticks;

                response = await sqliteService.GetResumeInfo(resumeRequest);

                // A matching record supplies the stored key and offset; Start tells the server
                // where to resume.
                if (response.Body is ResumeInfo resumeInfo)
                {
                    apiRequest.Body.Key = resumeInfo.FileKey;
                    position = resumeInfo.Position;
                    apiRequest.Body.Start = position.ToString();
                }
            }

            var basicService = Application.ServiceProvider.Instance.Get<IBasicService>();

            if (position == 0)
            {
                response = await basicService.DownLoadExtension(apiRequest);

                if (Status.OK != response.Code)
                {
                    return response;
                }

                JObject jBody = JObject.Parse(response.Body);
                // Result code 100 means the key was issued. Code 211 becomes NotFound. Any other
                // code returns the response unchanged.
                var resultCode = int.Parse(jBody["resultCode"].ToString());

                if (100 != resultCode)
                {
                    if (211 == resultCode)
                    {
                        response.Code = Status.NotFound;
                    }

                    return response;
                }

                apiRequest.Body.Key = jBody["filekey"].ToString();  
            }

            if (resumeRequest != null)
            {
                // The key is copied here so every checkpoint saves it for a later resume.
                resumeRequest.Body.FileKey = apiRequest.Body.Key;
            }

            response = await basicService.DownLoadExtension(apiRequest);

            if (Status.OK != response.Code)
            {
                return response;
            }

            try
            {

                // A fresh download truncates the target. A resume opens it without truncating, so
                // the bytes already written survive.
                using (var dataStream = await (response.Body as System.Net.Http.HttpContent).ReadAsStreamAsync())
                using (var fileStream = new FileStream(target, position == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {

                    if(dataStream.CanTimeout)
                    {
                        // A stalled read then throws after 3 seconds, which the catch below turns
                        // into NG.
                        dataStream.ReadTimeout = 3000;
                    }

                    while (position < size)
                    {
                        // The block index before the read. After the write, crossing into a new
                        // block triggers a checkpoint and a progress call. Example: position
                        // 65000, read 1000 gives 66000; 65000/65536 is 0 and 66000/65536 is 1, so
                        // it fires. Reads can return fewer bytes than asked, so this test replaces
                        // a per-read check.
                        int truncated = (int)(position / READ_BUFFER_SIZE);

                        // A fresh download starts from an empty file; a resumed one keeps the
                        // existing bytes, so seeking makes writes land at the resumed offset.
                        fileStream.Position = position;
                        byte[] buffer = new byte[READ_BUFFER_SIZE];
                        var count = dataStream.Read(buffer, 0, buffer.Length);
                        if (count <= 0)
                        {
                            // The stream ended before the expected size. The resume record is
                            // kept, so the next attempt restarts from the last saved block
                            // boundary.
                            return new TResponse() { Code = Status.NG };
                        }
                        fileStream.Write(buffer, 0, count);
                        // Written bytes reach the file before a checkpoint can record their
                        // offset.
                        fileStream.Flush();
                        position += count;

                        if (truncated < (int)(position / READ_BUFFER_SIZE))
                        {
                            if (resumeRequest != null)
                            {
                                resumeRequest.Body.Position = position;
                                await sqliteService?.SetResumeInfo(resumeRequest);                                
                            }

                            // A true return from the callback requests cancellation. The resume
                            // record stays, so a later call can continue.
                            if (notifyProgress?.Invoke(size, position) == true)
                            {
                                await Task.Run(dataStream.Dispose);
                                return new TResponse() { Code = Status.Cancel };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.Debug(ex.ToString());

                return new TResponse() { Code = Status.NG };
            }

            if (resumeRequest != null)
            {
                // The record is removed only after the whole size has been written.
                await sqliteService?.DeleteResumeInfo(resumeRequest);
            }

            // The local file takes the remote modification time.
            File.SetLastWriteTime(target, DateTime.Parse(dateModified));

            return new TResponse() { Code = Status.OK };

        }

        #endregion
    }
}
