/*
 * Wraps one ticket JSON object and reads its fields on demand, and runs the ticket service calls
 * that list, fetch or remove tickets. GetList and Detail send a TRequest through the
 * ITicketService from ServiceProvider. On a Status.OK reply they turn the body's "resultDatas"
 * array into TicketInfo objects through GenerateList and pass them to the callback. Delete sends
 * the ticket's own AccessCode.
 */
using Application;
using Common.Helpers;
using Common.Services;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace Common.Models
{
    public class TicketInfo
    {
        /// <summary>
        /// Every property reads from this object on each access, so a missing key throws at that
        /// read rather than at construction.
        /// </summary>
        private readonly JObject _jObject;
        public string Href => _jObject["href"].ToString();
        public string AccessCode => _jObject["accessCode"].ToString();
        public string AccountName => _jObject["accountName"].ToString();
        public string FilePath => _jObject["filePath"].ToString();
        public string AccessPassword => _jObject["accessPassword"].ToString();
        public string AccessUrl => _jObject["accessUrl"].ToString();
        /// <summary>
        /// The C# enum cast does not check that the integer is a defined NodeType member.
        /// </summary>
        public NodeType FileFolderFlag => (NodeType)(int)_jObject["fileFolderFlag"];
        public string AccessCount => _jObject["accessCount"].ToString();
        public string AccessCountLimit => _jObject["accessCountLimit"].ToString();
        public string AccessDateLimit => _jObject["accessDateLimit"].ToString();
        public ShareKind ShareKind => (ShareKind)(int)_jObject["shareKind"];
        public string CreateDate => _jObject["createDate"].ToString();
        public string UpdateDate => _jObject["updateDate"].ToString();
        public bool IsDirectory => NodeType.FOLDER == this.FileFolderFlag;


        /// <summary>
        /// Private, so instances only come from GenerateList.
        /// </summary>
        private TicketInfo(JObject jObject)
        {
            _jObject = jObject;
        }


        public static List<TicketInfo> GenerateList(string responseJson)
        {
            List<TicketInfo> ticketList = new List<TicketInfo>();

            // A body without "resultDatas" yields an empty list; malformed JSON makes Parse throw.
            var ticketInfos = JObject.Parse(responseJson)["resultDatas"];
            
            if(null != ticketInfos)
            {
                // Each element is cast to JObject, so a non-object entry throws
                // InvalidCastException.
                foreach (JObject jResult in ticketInfos)
                {
                    ticketList.Add(new TicketInfo(jResult));
                }
            }

            return ticketList;
        }


        /// <summary>
        /// The callback runs only on Status.OK and may be null; the response is returned either way
        /// so callers can inspect failures.
        /// </summary>
        public static async Task<TResponse> GetList(Action<List<TicketInfo>> callback)
        {
            var response = await ServiceProvider.Instance.Get<ITicketService>().GetList(new TRequest());

            if (Status.OK == response.Code) callback?.Invoke(TicketInfo.GenerateList(response.Body));

            return response;
        }


        public static async Task<TResponse> Detail(string href, Action<List<TicketInfo>> callback)
        {
            var request = new TRequest();
            request.Body.Href = href;

            var response = await ServiceProvider.Instance.Get<ITicketService>().Detail(request);
            if (Status.OK == response.Code) callback?.Invoke(TicketInfo.GenerateList(response.Body));

            return response;
        }


        /// <summary>
        /// No callback here; the caller reads the returned response.
        /// </summary>
        public async Task<TResponse> Delete()
        {
            var request = new TRequest();
            request.Body.AccessCode = AccessCode;

            return await ServiceProvider.Instance.Get<ITicketService>().Remove(request);
        }
    }
}
