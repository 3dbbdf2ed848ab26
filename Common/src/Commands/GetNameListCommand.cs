/*
 * Turns a directory listing into a plain list of names. It asks the basic service for the listing
 * and, when the status is OK, replaces the JSON response body with the names found under
 * response.items. Any other status returns the service response untouched.
 */
using Application;
using Application.Core;
using Common.Helpers;
using Common.Models;
using Common.Services;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// 対象名一覧取得バッチ
    /// </summary>
    [Autofac]
    public sealed class GetNameListCommand : IGetNameListCommand
    {
        /// <summary>
        /// 指定したパスの直下の対象名リストを取得
        /// </summary>
        /// <param name="request">リクエスト情報</param>
        public async Task<TResponse> Execute(TRequest request)
        {
            // 対象名一覧情報取得
            var response = await ServiceProvider.Instance.Get<IBasicService>().GetList(request);

            // 成功
            if (Status.OK == response.Code)
            {
                // The list is created before the resultCode check, so a body with resultCode other
                // than 200 still ends up as an empty list rather than the original JSON.
                var nameList = new List<string>();

                // The body is read as a dynamic ExpandoObject, so resultCode, response and items
                // are looked up at run time, and a missing member throws.
                dynamic body = JsonConvert.DeserializeObject<ExpandoObject>(response.Body);
                if (body.resultCode == 200)
                {
                    foreach (var item in body.response.items)
                    {
                        // Each item must carry a name member; for example, items named a and b
                        // give the list [a, b].
                        nameList.Add(item.name);
                    }
                }
                response.Body = nameList;
            }

            return response;
        }
    }
}
