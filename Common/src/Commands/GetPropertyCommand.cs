/*
 * Fetches property information by passing the request straight to the basic service and returning
 * whatever response it produces, with no logging and no checks on status.
 */
using Application;
using Application.Core;
using Common.Helpers;
using Common.Models;
using Common.Services;
using System;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// プロパティ取得バッチ
    /// </summary>
    [Autofac]
    public sealed class GetPropertyCommand : IGetPropertyCommand
    {
        /// <summary>
        /// プロパティ情報取得
        /// </summary>
        /// <param name="request">リクエスト情報</param>
        public async Task<TResponse> Execute(TRequest request)
        {
            // The service is looked up from the shared provider on each call.
            var response = await ServiceProvider.Instance.Get<IBasicService>().GetProperty(request);

            return response;
        }
    }
}
