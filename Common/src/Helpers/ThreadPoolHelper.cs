using Application;
using Application.Infrastructure.ThreadPool;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Common.Helpers
{
    public class ThreadPoolHelper
    {
        /// <summary>
        /// Returns the pool's current works whose payload has a TaskName containing taskName as a
        /// substring, so "Sync" also matches "SyncAll"; works with a null Context are skipped.
        /// </summary>
        public static List<Work> GrapWorksOf(string taskName)
        {
            var wks = new List<Work>();
            var pool = ServiceProvider.Instance.Get<IThreadPool>();
            pool.GetWorks().ForEach((wk) =>
            {
                if (wk.Context != null)
                {
                    // Converting the payload to a JObject lets any payload type be checked by key.
                    var payload = JObject.FromObject(wk.Context.Payload);
                    if (payload.ContainsKey("TaskName") && payload["TaskName"].ToString().Contains(taskName))
                    {
                        wks.Add(wk);
                    }
                }
            });
            return wks;
        }
        
        /// <summary>
        /// Unlike GrapWorksOf, this needs only the presence of a TaskName key, whatever its value.
        /// </summary>
        public static List<Work> GrapWorksOfTask()
        {
            var wks = new List<Work>();
            var pool = ServiceProvider.Instance.Get<IThreadPool>();
            foreach (var wk in pool.GetWorks())
            {
                if (wk.Context != null)
                {
                    // A payload that is not an IDictionary<string, object> makes this cast throw
                    // InvalidCastException.
                    var payload = (IDictionary<string, object>)wk.Context.Payload;
                    if (payload.ContainsKey("TaskName"))
                    {
                        wks.Add(wk);
                    }
                }
            }
            return wks;
        }
    }
}
