/*
 * Checks an account by sending its name and password through the registered auth command; only an
 * OK status counts as valid.
 */
using Common.Commands;
using Common.Helpers;
using Common.Models;
using Domain.Models;

namespace Presentaion.MAUI.Helpers;

public class AccoutHelper
{
    /// <summary>
    /// 账户是否有效
    /// </summary>
    public static bool ValidAccount(Account account)
    {
        // Empty credentials fail at once without a network call.
        if (string.IsNullOrEmpty(account.Name) || string.IsNullOrEmpty(account.Password))
        {
            return false;
        }

        // Runs on the thread pool, so blocking on Result does not wait on the caller's UI context.
        return Task.Run<bool>(async () =>
        {
            var request = new TRequest();
            request.Body.Name = account.Name;
            request.Body.Password = account.Password;
            var httpResp = await Application.ServiceProvider.Instance.Get<IAuthCommand>().Execute(request);
            // Any other status code returns false.
            return Status.OK == httpResp.Code;
        }).Result;
    }
}
