/*
 * Uploads a local file to a remote directory in resumable chunks through IBasicService,
 * checksumming the data with a running CRC-32. UploadFile first sends an empty-range probe to get
 * a content key, plus the range and checksum the server already holds. When the server answers
 * with result code 209, it calls MkdirParents to create the directory and probes again. It then
 * sends blocks from the offset the server reports, each with its range and cumulative CRC, and
 * takes the next offset and seed checksum from every reply. UploadFileRetry repeats the whole
 * upload after exceptions.
 */
using Application;
using Common.Models;
using Common.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Common.Helpers
{
    public static class UploadHelper
    {
        #region "CRC"
        /// <summary>
        /// Reflected form of the CRC-32 polynomial, matching the right-shifting loop below.
        /// </summary>
        private const uint CRC_POLY = 0xedb88320;
        /// <summary>
        /// Continues a CRC-32 from prev over the first count bytes, so one checksum can run across
        /// chunks; the inversions before and after make prev 0 with count 0 return 0.
        /// </summary>
        private static uint ComputeCrc32(byte[] bytes, uint prev, int count)
        {
            var crc = prev ^ 0xffffffff;
            for (int i = 0; i < count; i++)
            {
                // Computes the table entry for this byte bit by bit instead of looking it up.
                uint t = (crc ^ bytes[i]) & 0xFF;
                for (int j = 0; j < 8; j++)
                {
                    if ((t & 0x01) == 0x01)
                        t = (t >> 1) ^ CRC_POLY;
                    else
                        t >>= 1;
                }

                crc = (crc >> 8) ^ t;
            }
            return crc ^ 0xffffffff;
        }
        #endregion

        /// <summary>
        /// Only exceptions trigger a retry, with a 3-second pause after each; any returned
        /// response, including NG or Cancel, ends the loop at once, and a retryCount of 0 or less
        /// returns NG without trying.
        /// </summary>
        public static TResponse UploadFileRetry(string localPath, string target, string alias, Func<long, long, bool> notifyProgress, int retryCount)
        {
            int retry = 0;
            while(retry < retryCount)
            {
                try
                {
                    // Blocks the calling thread until the whole upload finishes.
                    return UploadFile(localPath, target, alias, notifyProgress).Result;
                }
                catch(Exception e)
                {
                    LoggerHelper.Info("Exception occured:" + e.Message);
                }

                System.Threading.Thread.Sleep(3000);
                retry++;
            }

            return new TResponse { Code = Status.NG };
        }

        public static async Task<TResponse> UploadFile(string localPath, string target, string alias, Func<long, long, bool> notifyProgress = null)
        {
            var fileInfo = new FileInfo(localPath);
            var request = new TRequest();
            // Trailing slashes are collapsed to exactly one, e.g. "a/b//" becomes "a/b/".
            request.Body.Path = target.TrimEnd('/') + "/";
            using (MD5 md5 = MD5.Create())
            {
                // The device id is the lowercase hex MD5 of machine name plus user name, so it
                // stays the same for one machine and user.
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + Environment.UserName));
                StringBuilder hashString = new StringBuilder();

                foreach (byte value in hash)
                {
                    hashString.Append(value.ToString("x2"));
                }

                request.Body.Devid = hashString.ToString();
            }

            // Probe request: empty range with the real total, count 0 and a zero checksum, asking
            // for the upload state rather than sending data.
            request.Body.Contentrange = string.Format("0-0/{0:D}", fileInfo.Length);
            request.Body.Timestamp = fileInfo.LastWriteTime.ToString("yyyyMMddHHmmss");
            request.Body.Count = 0;
            request.Body.Name = alias ?? fileInfo.Name;
            request.Body.Chksum = string.Format("{0:x8}", 0);

            // A callback returning true cancels; with no callback the upload continues.
            var cont = notifyProgress?.Invoke(fileInfo.Length, 0);
            if (cont ?? false)
            {
                return new TResponse
                {
                    Code = Status.Cancel,
                };
            }

            var service = ServiceProvider.Instance.Get<IBasicService>();
            JObject jBody;
            // Loops only to repeat the probe after creating the target directory on code 209; code
            // 300 maps to Unauthorized and other codes to NG.
            while (true)
            {
                var response = await service.UpLoadExtension(request);
                if (Status.OK != response.Code)
                {
                    return response;
                }

                jBody = JObject.Parse(response.Body);
                if (jBody.ContainsKey("contentkey"))
                {
                    break;
                }
                else
                {
                    var resultCode = jBody["resultCode"].Value<int>();
                    switch (resultCode)
                    {
                        case 209://not found, create path and retry:
                            response = await MkdirParents(target);
                            if (Status.OK == response.Code)
                            {
                                continue;
                            }
                            else
                            {
                                return response;
                            }
                        case 300:
                            return new TResponse { Code = Status.Unauthorized };
                        default:
                            return new TResponse { Code = Status.NG };
                    }
                }
            }

            request.Body.Contentkey = jBody["contentkey"].ToString();

            // An empty file is completed by one request with range "0-0/0" and the content key.
            if (fileInfo.Length == 0)
            {
                request.Body.Contentrange = "0-0/0";
                var response = await service.UpLoadExtension(request);
                notifyProgress?.Invoke(fileInfo.Length, 0);
                return response;
            }

            // The reply range "start-end/total" gives the last byte held; "0-1023/5000" yields
            // 1023, so sending resumes at 1024, while an end of 0 is treated as nothing held.
            long uploaded = long.Parse(jBody["contentrange"].ToString().Split(new char[] { '/', '-' })[1]);
            if (uploaded != 0)
            {
                uploaded++;
            }

            int pagesize = ApiHelper.DATA_BLOCK;//upload 512KB per request
            using (FileStream stream = fileInfo.OpenRead())
            {
                byte[] data = new byte[pagesize];
                while (uploaded < fileInfo.Length)
                {
                    // Seeks on every pass because the server's reply, not the bytes read, sets the
                    // next offset.
                    stream.Position = uploaded;
                    // The last block may be short, so Count, not the buffer size, bounds both the
                    // CRC and the range.
                    request.Body.Count = stream.Read(data, 0, pagesize);
                    request.Body.Data = data;

                    // Seeding with the server's checksum makes each chunk's CRC cover all bytes up
                    // to its end.
                    uint prevChksum = uint.Parse(jBody["chksum"].ToString(), NumberStyles.HexNumber);
                    request.Body.Chksum = string.Format("{0:x8}", ComputeCrc32(data, prevChksum, request.Body.Count));
                    // The range is inclusive: offset 1024 with 512 bytes read gives
                    // "1024-1535/5000".
                    request.Body.Contentrange = string.Format("{0:D}-{1:D}/{2:D}", uploaded, uploaded + request.Body.Count - 1, fileInfo.Length);

                    var response = await service.UpLoadExtension(request);
                    if (Status.OK != response.Code)
                    {
                        return response;
                    }

                    jBody = JObject.Parse(response.Body);
                    if (!jBody.ContainsKey("contentrange"))
                    {
                        response.Code = Status.NG;
                        return response;
                    }

                    // The next offset is the reported end plus one; the loop ends once it reaches
                    // the file length.
                    uploaded = long.Parse(jBody["contentrange"].ToString().Split(new char[] { '/', '-' })[1]) + 1;//to be continued
                    cont = notifyProgress?.Invoke(fileInfo.Length, uploaded);
                    if (cont ?? false)
                    {
                        return new TResponse
                        {
                            Code = Status.Cancel,
                        };
                    }
                }
            }

            return new TResponse
            {
                Code = Status.OK,
            };
        }

        /// <summary>
        /// Creates target after making sure its parent exists, walking upward until the root
        /// constant. A NotFound on the parent creates that parent first, and any other non-OK
        /// status stops the walk.
        /// </summary>
        public static async Task<TResponse> MkdirParents(string target)
        {
            var request = new TRequest();
            // Path.GetDirectoryName can return backslashes, so they are turned back into the
            // remote path's slashes.
            request.Body.Href = Path.GetDirectoryName(target).Replace('\\', '/');
            if (request.Body.Href != CConstantHelper.ROOT_DIRECTORY)
            {
                var response = await ServiceProvider.Instance.Get<IBasicService>().GetProperty(request);
                if (Status.NotFound == response.Code)
                {
                    //create parent first
                    response = await MkdirParents(request.Body.Href);
                }

                if (Status.OK != response.Code)
                {
                    return response;
                }
            }

            request.Body.Href = target;
            return await ServiceProvider.Instance.Get<IBasicService>().Mkdir(request);

        }
    }
}
