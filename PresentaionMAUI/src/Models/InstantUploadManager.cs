/*
 * Keeps the instant-upload watermark, a tick count stored under the INS_START setting both in
 * SQLite and in the in-memory XSetting.Cst cache; the key's presence in the cache is what marks
 * the feature enabled. Enable writes the watermark and, if the write succeeds, starts the platform
 * upload service. Disable removes the value from both stores and stops the service. GetStartTicks
 * reads the stored value back and gives -1 when it is absent or the read fails.
 */
using Common;
using Common.Helpers;
using Common.Models;
using Common.Services;
using Domain.Helpers;
using Domain.Models;
using Presentaion.MAUI.Services.Interfaces;

namespace Presentaion.MAUI.Models;

public static class InstantUploadManager
{
    /// <summary>
    /// Five minutes between upload passes.
    /// </summary>
    public static readonly int DEFAULT_INTERVAL_MILLIS = 300000;

    public static bool IsEnabled => XSetting.Cst.ContainsKey(SettingKey.INS_START);

    public static async Task Enable(bool isAll)
    {
        // With isAll the watermark is 0, so all existing media qualify; otherwise it is the
        // current local time, so only media taken afterwards are picked up.
        if (await UpdateDB(isAll ? 0 : DateTime.Now.Ticks))
        {
            Microsoft.Maui.Controls.DependencyService.Get<IInstantUploadService>(Microsoft.Maui.Controls.DependencyFetchTarget.GlobalInstance).Start();
        }
    }

    public static async Task Disable()
    {
        if (IsEnabled) { XSetting.Cst.Remove(SettingKey.INS_START); }

        TRequest request = new();
        request.Body.Key = SettingKey.INS_START;
        await Application.ServiceProvider.Instance.Get<ISqliteService>().DeleteSetting(request);
        Microsoft.Maui.Controls.DependencyService.Get<IInstantUploadService>(Microsoft.Maui.Controls.DependencyFetchTarget.GlobalInstance).Stop();
    }

    public static async Task<bool> UpdateDB(long ticks)
    {
        TRequest request = new();
        request.Body.Key = SettingKey.INS_START;
        request.Body.Value = ticks.ToString();

        TResponse response = await Application.ServiceProvider.Instance.Get<ISqliteService>().UpdateSetting(request);
        if (Status.OK == response.Code)
        {
            // The cache is written only after the database write succeeds, so a failed write
            // leaves IsEnabled unchanged.
            XSetting.Cst[SettingKey.INS_START] = ticks.ToString();
            return true;
        }
        else { return false; }
    }

    public static async Task<long> GetStartTicks()
    {
        // -1 signals "not set", which callers test with a negative check.
        long ticks = -1;

        TRequest request = new();
        request.Body.Key = SettingKey.INS_START;
        TResponse response = await Application.ServiceProvider.Instance.Get<ISqliteService>().GetSettings(request);
        if (Status.OK == response.Code)
        {
            List<Setting> settings = response.Body;
            if (0 < settings.Count) { ticks = long.Parse(settings.First().Value); }
        }

        return ticks;
    }
}
