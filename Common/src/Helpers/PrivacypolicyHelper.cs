/*
 * Downloads the privacy policy once into a local folder in the background, hashes the file with
 * MD5, and compares that hash with the one stored under the COM_PHASH setting to decide whether
 * the user has agreed. Init must run before Default is used: it creates the single instance and
 * starts the download. Later property reads block until the hash task finishes. AgreeAsync sends
 * the current hash through the set-setting command and caches it locally only when the reply is
 * OK.
 */
using Application;
using Common.Commands;
using Common.Models;
using Common.Services;
using Domain.Helpers;
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Common.Helpers
{
    public class PrivacypolicyHelper
    {
        private static PrivacypolicyHelper _instance;
        private readonly string _localFile;
        /// <summary>
        /// Holds one of three results: the hex MD5 of the downloaded file, an empty string when the
        /// server answers NotFound, or null for any other status or exception.
        /// </summary>
        private Task<string> _hash;

        private PrivacypolicyHelper(string localPath)
        {
            // Only the file name part of the configured document path is kept, so the file is
            // saved directly inside localPath.
            _localFile = Path.Combine(localPath, Path.GetFileName(XSetting.Api.diskapi.document.privacypolicy.ToString()));
        }

        public static void Init(string localPath)
        {
            // Later Init calls are ignored, even with a different path, and start no new download.
            if (_instance == null)
            {
                _instance = new PrivacypolicyHelper(localPath);
                _instance.Download();
            }
        }

        public static PrivacypolicyHelper Default
        {
            get
            {
                if (_instance == null)
                {
                    throw new InvalidOperationException("Call Init() first.");
                }

                return _instance;
            }
        }

        public static string Url
        {
            get
            {
                return XSetting.Api.diskapi.baseUrl + XSetting.Api.diskapi.document.privacypolicy;
            }
        }

        public bool IsAgreed
        {
            get
            {
                if (IsError)
                {
                    return false;
                }

                // An empty hash means the server has no policy, and that counts as agreed.
                if (_hash.Result.Length == 0)
                {
                    return true;
                }

                if (!XSetting.Cst.ContainsKey(SettingKey.COM_PHASH))
                {
                    return false;
                }

                string agreedHash = XSetting.Cst[SettingKey.COM_PHASH];
                if (string.IsNullOrEmpty(agreedHash))
                {
                    return false;
                }

                return agreedHash.Equals(_hash.Result);
            }
        }

        public bool IsError
        {
            get => _hash.Result == null;
        }

        public string LocalFile
        {
            get => _localFile;
        }

        public Task AgreeAsync()
        {
            TRequest request = new TRequest();
            request.Body.AccountName = null;
            request.Body.Key = SettingKey.COM_PHASH;
            request.Body.Value = _hash.Result;
            return ServiceProvider.Instance.Get<ISetSettingCommand>().Execute(request).ContinueWith((result) =>
            {
                TResponse response = result.Result;
                if (Status.OK == response.Code)
                {
                    // The local setting changes only on OK, so a failed request leaves IsAgreed as
                    // it was.
                    XSetting.Cst[SettingKey.COM_PHASH] = _hash.Result;
                }
            });
        }

        private void Download()
        {
            _hash = Task.Run(async () => {
                try
                {
                    TResponse response = await ServiceProvider.Instance.Get<IDocumentService>().GetPrivacypolicy();
                    if (Status.OK == response.Code)
                    {
                        HttpContent content = response.Body as HttpContent;
                        using (Stream dataStream = await content.ReadAsStreamAsync())
                        {
                            using (FileStream fileStream = new FileStream(_localFile, FileMode.Create, FileAccess.ReadWrite))
                            {
                                dataStream.CopyTo(fileStream);
                                // The stream must be rewound, because CopyTo leaves the position
                                // at the end and hashing from there would read no bytes.
                                fileStream.Position = 0;
                                byte[] hash = new MD5CryptoServiceProvider().ComputeHash(fileStream);
                                // BitConverter gives text like "A1-B2"; removing the dashes leaves
                                // 32 hex characters for the 16-byte MD5.
                                return BitConverter.ToString(hash).Replace("-", string.Empty);
                            }
                        }
                    }
                    else if( Status.NotFound == response.Code)
                    {
                        return string.Empty;
                    }
                }
                catch (Exception e)
                {
                    // After logging, control falls through to return null, which IsError reports.
                    LoggerHelper.Info("Exception" + e.Message);
                }
                return null;
            });
        }
    }
}
