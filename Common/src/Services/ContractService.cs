/*
 * Sends a new password to a configured contract API action and returns OK only when the call
 * succeeds and the returned JSON carries the expected status codes.
 */
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Threading.Tasks;

using Application.Core;
using Application.Interfaces;
using Common.Helpers;
using Common.Models;

namespace Common.Services
{
    [Autofac(true)]
    public class ContractService : IContractService, IService
    {
        public async Task<TResponse> ChangePassword(TRequest request)
        {
            LoggerHelper.Info("*", 21);

            TResponse result = await ApiHelper.CallStringApi(XSetting.Api.diskapi.actions.contract.changePassword,
                new System.Collections.Generic.Dictionary<string, string>
                {
                    { "password", request.Body.NewPassword }
                });

            if (Status.OK == result.Code)
            {
                // Deserializing into an ExpandoObject lets the dynamic status fields below be read
                // by name.
                dynamic output = JsonConvert.DeserializeObject<ExpandoObject>(result.Body, new ExpandoObjectConverter());

                // Both values must match, so a reply with statusCode 200 but resultCode 101 is
                // logged and treated as a failure.
                if (output.status.statusCode == 200 && output.status.resultCode == 100)
                {
                    return new TResponse { Code = Status.OK };
                }

                LoggerHelper.Error($"Response.Body={output.ToString()}");
            }

            // Reached when the call itself is not OK or the status codes differ.
            return new TResponse { Code = Status.NG };
        }
    }
}
