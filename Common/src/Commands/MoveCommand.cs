/*
 * Moves a file through the basic service and accepts either a ready request or a source and
 * destination path pair. The path overload packs both paths into a new request and then makes the
 * same Move call as the request overload. Both overloads return the service response unchanged.
 */
using Application;
using Application.Core;
using Common.Models;
using Common.Services;
using System.Threading.Tasks;

namespace Common.Commands
{
    /// <summary>
    /// ファイルの移動実行バッチ
    /// </summary>
    [Autofac]
    public sealed class MoveCommand : IMoveCommand
    {
        /// <summary>
        /// 旧I/F
        /// </summary>
        /// <param name="srcPath">移動元のパス</param>
        /// <param name="destPath">移動先のパス</param>
        public async Task<TResponse> Execute(string srcPath, string destPath)
        {
            // This relies on the TRequest constructor creating Body, since the two assignments
            // that follow write into it.
            var request = new TRequest();
            // Only the source and destination paths are set, so every other request field keeps
            // its default.
            request.Body.Srcpath = srcPath;
            request.Body.Destpath = destPath;

            var service = ServiceProvider.Instance.Get<IBasicService>();
            var response = await service.Move(request);

            return response;
        }

        /// <summary>
        /// 新I/F
        /// </summary>
        /// <param name="request">リクエスト情報</param>
        public async Task<TResponse> Execute(TRequest request)
        {
            // The caller's request goes to Move as is, so the caller must already have set Srcpath
            // and Destpath.
            var response = await ServiceProvider.Instance.Get<IBasicService>().Move(request);

            return response;
        }
    }
}
