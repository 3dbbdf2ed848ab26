/*
 * Uploads a chunk of file data to the disk API as a multipart form and maps the HTTP reply to a
 * status. Fields of the dynamic request body become form parts, and the reply text is returned
 * only on success.
 */
namespace Common.Services
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Http;
	using System.Net.Http.Headers;
	using System.Threading.Tasks;
	using Application.Core;
	using Application.Interfaces;
	using Autofac;
	using Common.Helpers;
	using Common.Models;
	using Domain.Models;
	using Newtonsoft.Json;
	using static XSetting;

    public partial class BasicService : IBasicService, IService
    {
		public async Task<TResponse> UpLoadExtension(TRequest request)
		{
			
				// Without a "Data" key, an empty string part is sent; otherwise Count bytes from
				// the start of Data are sent, so Count must not exceed its length.
				var data = ((IDictionary<string, object>)request.Body).ContainsKey("Data") == false ? new StringContent(string.Empty) : new ByteArrayContent((byte[])request.Body.Data, 0, (int)request.Body.Count);
				data.Headers.Add("Content-Disposition", StringHelper.EncodeHeaderValue(request.Body.Name as string));

				using (var content = new MultipartFormDataContent
				{
					{ new StringContent(request.Body.Path), "path" },
					{ new StringContent(request.Body.Devid), "devid" },
					{ new StringContent(request.Body.Chksum), "chksum" },
					{ new StringContent(request.Body.Contentrange), "contentrange" },
					{ new StringContent(request.Body.Timestamp), "timestamp" },
					{ new StringContent(Config.DeviceName), "opesrc" },
				})

				{
					content.Add(data);

					// Contentkey is added only when the body defines it.
					if (((IDictionary<string, object>)request.Body).ContainsKey("Contentkey"))
					{
						content.Add(new StringContent(request.Body.Contentkey), "contentkey");
					}

					string baseUrl = Api.diskapi.baseUrl + Api.diskapi.actions.basic.upLoadExtension;
					// The form and every part added to it are disposed when the using block ends.
					var response =await  ApiHelper.GetClient().PostAsync(baseUrl, content);

					if (response.StatusCode == HttpStatusCode.OK)
					{
						// An OK reply that lacks content or a request message counts as offline.
						if (response.Content == null || response.RequestMessage == null)
						{
							return new TResponse
							{
								Code = Status.OffLine
							};
						}

						var responseString = await response.Content.ReadAsStringAsync();

						return new TResponse
						{
							Code = Status.OK,
							Body = responseString
						};
					}
					else if (response.StatusCode == HttpStatusCode.Unauthorized)
					{
						return new TResponse
						{
							Code = Status.Unauthorized
						};
					}
				}


			// Any status other than OK or Unauthorized ends here as NG.
			return new TResponse
			{
				Code = Status.NG
			};
		}
    }
}
