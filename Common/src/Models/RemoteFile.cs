/*
 * Wraps one JSON item from the remote file service and reads every property from it on each
 * access, so nothing is copied or validated when an instance is built. Instances come from parsing
 * list responses, from FromHref, which queries a single path, or from factories that build
 * stand-alone JSON for the root, a new entry or a missing path. Delete, CompDelete, Restore and
 * GetDelList put an href into a TRequest and send it through services resolved from
 * Application.ServiceProvider.
 */
using Common.Helpers;
using Common.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.Models
{
    public class RemoteFile
    {
        /// <summary>
        /// The single source for all computed properties; a key that is absent makes the matching
        /// property throw when it is read.
        /// </summary>
        private readonly JObject _jObject;

        public string Href => _jObject["href"].ToString();

        public string Name => _jObject["name"].ToString();

        public string DateModified => _jObject["prop"]["datetime"].ToString();

        /// <summary>
        /// Parses "actualsize" as a long; the factory methods store 0 here, so the items they build
        /// report a size of 0.
        /// </summary>
        public long Size => long.Parse(_jObject["prop"]["actualsize"].ToString());

        public string ReadableSize => _jObject["prop"]["size"].ToString();

        public string Contenttype => _jObject["prop"]["contenttype"].ToString();

        public string OperationSource { get; set; }

        /// <summary>
        /// Only the content type decides this, so RootItem and NewItem count as directories and
        /// NotFound items, whose type is empty, do not.
        /// </summary>
        public bool IsDirectory => "httpd/unix-directory".Equals(Contenttype);

        /// <summary>
        /// Href must equal a list entry exactly, so "/Photos" matches while "/Photos/" or "/photos"
        /// does not.
        /// </summary>
        public bool IsInitDir => IsDirectory && InitDirList.Contains(Href);

        public bool IsRoot => CConstantHelper.ROOT_DIRECTORY.Equals(Href);

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so an octet-stream item counts as an image only when
        /// its name ends in ".heic", compared ignoring case.
        /// </summary>
        public bool IsImage => MimeTypeHelper.MimeTypeIsImage(Contenttype) || "application/octet-stream".Equals(Contenttype) && Name.EndsWith(".heic", true, null);

        /// <summary>
        /// When "ticketcount" is absent the result is false and no parse happens; a present value
        /// must parse as an int.
        /// </summary>
        public bool HasTicket => _jObject.ContainsKey("ticketcount") && int.Parse(_jObject["ticketcount"].ToString()) > 0;

        private static readonly List<string> InitDirList = new List<string>
        {
            "/Documents",
            "/Movies",
            "/Music",
            "/Photos",
            "/Sync",
        };

        // 回收站目录
        public static async Task<TResponse> GetDelList(Action<List<RemoteFile>> callback)
        {
            // The service call runs on the thread pool; the callback gets the parsed trash list
            // only when the code is OK, and the response is returned in every case.
            return await Task.Run(async () =>
            {
                var response = await Application.ServiceProvider.Instance.Get<ITrashService>().GetDelList(new TRequest());
                if (Status.OK == response.Code)
                {
                    callback?.Invoke(GenerateTrashList(response.Body));
                }
                return response;
            });
        }
        
        // 删除
        public async Task<TResponse> Delete()
        {
            var request = new TRequest();
            request.Body.Href = Href;
            return await Application.ServiceProvider.Instance.Get<IBasicService>().Delete(request);
        }

        // 彻底删除
        public async Task<TResponse> CompDelete(string href = null)
        {
            // A null or empty argument falls back to this item's own Href.
            if (string.IsNullOrEmpty(href))
            {
                href = Href;
            }
            var request = new TRequest();
            request.Body.Href = href;
            return await Application.ServiceProvider.Instance.Get<ITrashService>().CompDel(request);
        }

        // 恢复
        public async Task<TResponse> Restore(string href = null)
        {
            // Same fallback as CompDelete: without an argument, this item's Href is restored.
            if (string.IsNullOrEmpty(href))
            {
                href = Href;
            }
            var request = new TRequest();
            request.Body.Href = href;
            return await Application.ServiceProvider.Instance.Get<ITrashService>().Restore(request);
        }

        public bool IsNotFound { get; set; } = false;

        /// <summary>
        /// Private, so instances exist only through the static factories and parsers below.
        /// </summary>
        private RemoteFile(JObject jObject)
        {
            _jObject = jObject;

        }

        public static RemoteFile RootItem()
        {
            // dynamic allows prop fields to be assigned by member name, which adds those keys to
            // the nested JObject.
            dynamic jObject = new JObject
            {
                ["href"] = CConstantHelper.ROOT_DIRECTORY,
                ["name"] = "",
                ["prop"] = new JObject(),
            };
            jObject.prop.actualsize = 0;
            jObject.prop.contenttype = "httpd/unix-directory";
            // The root has no server record, so its modification date is the current local time.
            jObject.prop.datetime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            jObject.prop.size = "-";
            return new RemoteFile(jObject);
        }

        private static RemoteFile NewItem(string name)
        {
            // Builds a named directory entry with an empty href and "-" as its date.
            dynamic jObject = new JObject
            {
                ["href"] = "",
                ["name"] = name,
                ["prop"] = new JObject(),
            };
            jObject.prop.actualsize = 0;
            jObject.prop.contenttype = "httpd/unix-directory";
            jObject.prop.datetime = "-";
            jObject.prop.size = "-";
            return new RemoteFile(jObject);
        }

        private static RemoteFile NotFound(string href)
        {
            // No "name" key is set, so check IsNotFound before reading Name.
            dynamic jObject = new JObject
            {
                ["href"] = href,
                ["prop"] = new JObject()
            };
            jObject.prop.actualsize = 0;
            jObject.prop.contenttype = "";
            jObject.prop.datetime = "-";
            jObject.prop.size = "-";
            RemoteFile remoteFile = new RemoteFile(jObject);
            remoteFile.IsNotFound = true;
            return remoteFile;
        }

        public static List<RemoteFile> GenerateList(string responseJson)
        {
            var list = new List<RemoteFile>();
            // List responses nest their items under response.items, while the trash response below
            // keeps items at the top level.
            foreach (JObject item in JObject.Parse(responseJson)["response"]["items"])
            {
                list.Add(new RemoteFile(item));
            }
            return list;
        }

        public static List<RemoteFile> GenerateTrashList(string responseJson)
        {
            var list = new List<RemoteFile>();
            foreach (JObject item in JObject.Parse(responseJson)["items"])
            {
                list.Add(new RemoteFile(item));
            }
            return list;
        }

        public static RemoteFile FromHref(string href)
        {
            // The root is answered locally, with no service call.
            if (CConstantHelper.ROOT_DIRECTORY.Equals(href))
            {
                return RootItem();
            }
            var request = new TRequest();
            request.Body.Href = href;
            // Blocks on .Result until the request ends: the first parsed item on OK, a NotFound
            // marker on NotFound, and null for any other code.
            return Task.Run(async () =>
            {
                var response = await Application.ServiceProvider.Instance.Get<IBasicService>().GetProperty(request);
                if (response.Code == Status.OK)
                {
                    return GenerateList(response.Body)[0];
                }
                else if (response.Code == Status.NotFound)
                {
                    return NotFound(href);
                }
                return null;
            }).Result;
        }

        // 判断是否是根目录/
        public static bool PathIsRoot(string href) => CConstantHelper.ROOT_DIRECTORY.Equals(href);
    }
}
