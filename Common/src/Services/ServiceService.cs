/*
 * Fetches OEM UI element data from a remote API, adding a platform code based on the current UI
 * type. A non-OK HTTP result is returned as is; otherwise the JSON body is checked and, on
 * success, replaced with its uielements part.
 */
using Application.Core;
using Common.Helpers;
using Common.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;

namespace Common.Services
{
	[Autofac(true)]
	public class ServiceService : IServiceService, Application.Interfaces.IService
	{
		private const string APIKEY_KEY = "apikey";
		private const string APIKEY_VALUE = "YOUR_API_KEY";
		private const string INFO_KEY = "info";
		private const string INFO_VALUE = "uielements";
		private const string UATYPE_KEY = "uatype";
		private const string UATYPE_WIN = "win";
		private const string UATYPE_MAC = "mac";
		private const string UATYPE_IOS = "ios";
		private const string UATYPE_DROID = "android";
		public async Task<TResponse> GetOemInfo(TRequest request)
		{
			LoggerHelper.Info();

			var queryString = new Dictionary<string, string>()
			{
				{ APIKEY_KEY, APIKEY_VALUE },
				{ INFO_KEY, INFO_VALUE }
			};
			// Common and Windows both send the win code; any other UI type reaches default and
			// sends no uatype parameter.
			switch (XSetting.Config.CurrentUI)
			{
				case Application.Helpers.UIType.Common:
				case Application.Helpers.UIType.Windows:
					queryString.Add(UATYPE_KEY, UATYPE_WIN);
					break;
				case Application.Helpers.UIType.Macintosh:
					queryString.Add(UATYPE_KEY, UATYPE_MAC);
					break;
				case Application.Helpers.UIType.Android:
					queryString.Add(UATYPE_KEY, UATYPE_DROID);
					break;
				case Application.Helpers.UIType.Iphone:
					queryString.Add(UATYPE_KEY, UATYPE_IOS);
					break;
				default:
					break;
			}

			TResponse response = await ApiHelper.CallStringApi(XSetting.Api.diskapi.service.actions.getOemInfo, queryString);

			// HTTPレスポンスが200以外は処理終了
			if (Status.OK != response.Code)
			{
				return response;
			}

			dynamic jsonData = JsonConvert.DeserializeObject<ExpandoObject>(response.Body, new ExpandoObjectConverter());
			// Both resultCode 100 and the nested statusCode 200 are required; a missing member on
			// the dynamic object throws at runtime.
			if (jsonData.resultCode == 100 && jsonData.status.statusCode == 200)
			{
				response.Body = jsonData.uielements;
			}
			else
			{
				LoggerHelper.Error($"Response.Body={jsonData.ToString()}");
				// An OK HTTP reply with a failing payload becomes NG, and the raw body is kept.
				response.Code = Status.NG;
			}

			return response;
		}
	}
}
