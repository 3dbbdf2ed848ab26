/*
 * Runs instant upload on Android as a data-sync foreground service. The IInstantUploadService
 * implementation only starts or stops InstantUploadWorkerService; each start command creates a
 * fresh cancellation source and notification, then runs a background loop with one pass every five
 * minutes. A pass queries MediaStore for DCIM images and videos taken after the watermark, sorts
 * them oldest first, skips any whose name already exists in the remote PHOTOS or MOVIES folder,
 * uploads the rest through a temporary file and advances the watermark after each handled item.
 * Once the loop stops, the feature is disabled.
 */
using Android.App;
using Android.Content;
using Android.Database;
using Android.Provider;
using Android.Runtime;
using AndroidX.Core.App;
using Common;
using Common.Helpers;
using Common.Models;
using Common.Services;
using Presentaion.MAUI.Helpers;
using Presentaion.MAUI.Models;

namespace Presentaion.MAUI.Services;

public class InstantUploadService : Interfaces.IInstantUploadService
{
    public void Start()
    {
        Microsoft.Maui.ApplicationModel.Platform.AppContext.StartForegroundService(
            new Intent(Microsoft.Maui.ApplicationModel.Platform.AppContext, typeof(InstantUploadWorkerService)));
    }

    public void Stop()
    {
        Microsoft.Maui.ApplicationModel.Platform.AppContext.StopService(
            new Intent(Microsoft.Maui.ApplicationModel.Platform.AppContext, typeof(InstantUploadWorkerService)));
    }
}

[Service(ForegroundServiceType = global::Android.Content.PM.ForegroundService.TypeDataSync)]
public class InstantUploadWorkerService : Service
{
    /// <summary>
    /// The same ID serves the foreground notification and each per-item update, so updates replace
    /// it instead of adding new ones.
    /// </summary>
    private const int SERVICE_RUNNING_NOTIFICATION_ID = 1002;
    private const string CHANNEL_ID = "InstantUploadServiceChannel_ID";
    private static readonly Android.Util.Size THUMBNAIL_SIZE = new(100, 100);
    /// <summary>
    /// GetMediaList looks up column indices by position: 0 id, 1 display name, 2 size, 3 MIME type,
    /// 4 date taken.
    /// </summary>
    private static readonly string[] PROJECTION =
    ["_id", "_display_name", "_size", "mime_type", "datetaken"];
    private static readonly Android.Net.Uri[] CONTENT_URIS =
    [MediaStore.Images.Media.ExternalContentUri, MediaStore.Video.Media.ExternalContentUri];

    /// <summary>
    /// Replaced on every start command; shared by the loop, each pass and OnTaskRemoved to stop
    /// work.
    /// </summary>
    private CancellationTokenSource _cts;
    private NotificationCompat.Builder _notificationBuilder;

    public override Android.OS.IBinder OnBind(Intent intent)
    {
        return null;
    }

    [return: GeneratedEnum]
    public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags,
        int startId)
    {
        _cts = new CancellationTokenSource();

        CreateNotification();
        // Wait wraps a thrown exception in AggregateException, which is why that type is caught.
        Task.Run(() =>
        {
            // A pass that throws ends the loop as a failed pass does.
            try { InstantUploadLoop().Wait(); }
            catch (AggregateException e) { LoggerHelper.Error(e.ToString()); _cts.Cancel(); }
            // Every way the loop stops requests cancellation (failed pass, exception, task
            // removal), so reaching here turns the feature off.
            if (_cts.Token.IsCancellationRequested) { InstantUploadManager.Disable(); }
        });
        // A service started with StartForegroundService must call StartForeground promptly, so it
        // is called here while the loop runs in the background.
        StartForeground(SERVICE_RUNNING_NOTIFICATION_ID, _notificationBuilder.Build());

        // Sticky asks Android to recreate the service after it is killed, which runs
        // OnStartCommand again with a new cancellation source.
        return StartCommandResult.Sticky;
    }

    public override void OnTaskRemoved(Intent rootIntent)
    {
        // Null-conditional because this can arrive before any start command; cancelling leads to
        // the feature being disabled.
        _cts?.Cancel();
        base.OnTaskRemoved(rootIntent);
    }

    private void CreateNotification()
    {
        NotificationChannel channel = new(CHANNEL_ID, new Java.Lang.String(XSetting.Strings["mobile.setting.text.instant"]), NotificationImportance.Default)
        {
            Description = XSetting.Strings["mobile.notify.instant.description"]
        };
        (GetSystemService(NotificationService) as NotificationManager).CreateNotificationChannel(channel);

        // Tapping the notification opens MainActivity; NewTask is needed to start an activity from
        // a service context.
        Intent openIntent = new(this, typeof(MainActivity));
        openIntent.SetFlags(ActivityFlags.NewTask);
        PendingIntent contentIntent = PendingIntent.GetActivity(this, 0, openIntent,
            PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent, null);

        // Starts silent; per-item updates switch sound on and the builder keeps that setting.
        _notificationBuilder = new NotificationCompat.Builder(this, CHANNEL_ID)
            .SetContentTitle(XSetting.Strings["mobile.notify.instant.enable"])
            .SetContentIntent(contentIntent)
            .SetOngoing(true)
            .SetForegroundServiceBehavior((int)NotificationCompat.ForegroundServiceBehaviorImmediate)
            .SetColor(AndroidX.Core.Content.ContextCompat.GetColor(this, Resource.Color.colorPrimary))
            .SetSilent(true)
            .SetLargeIcon(Android.Graphics.BitmapFactory.DecodeResource(Resources, Resource.Mipmap.appicon))
            .SetSmallIcon(Resource.Mipmap.appicon);
    }

    /// <summary>
    /// One pass every DEFAULT_INTERVAL_MILLIS (300000 ms, five minutes); a pass returning false
    /// cancels the loop. Cancelling during the delay ends it early and the loop test then ends the
    /// loop.
    /// </summary>
    private async Task InstantUploadLoop()
    {
        while (!_cts.Token.IsCancellationRequested)
        {
            if (await InstantUpload())
            {
                try { await Task.Delay(InstantUploadManager.DEFAULT_INTERVAL_MILLIS, _cts.Token); }
                catch (TaskCanceledException) { }
            }
            else { _cts.Cancel(); }
        }
    }

    private async Task<bool> InstantUpload()
    {
        // Each pass ensures shared setup has run, as the recreated service may start in a process
        // where it has not.
        BootstrapperService.Initialize();
        LoggerHelper.Info("Start");

        long startTicks = await InstantUploadManager.GetStartTicks();
        // A negative watermark means the setting is gone or unreadable, so the pass fails and the
        // loop stops.
        if (0 > startTicks || _cts.Token.IsCancellationRequested) { return false; }

        // Remote listings are fetched lazily, at most once per folder per pass, and reused for
        // later items.
        List<RemoteFile> remotePhotos = null;
        List<RemoteFile> remoteMovies = null;
        List<InstantUploadItem> uploadItems = GetMediaList(startTicks);
        foreach (InstantUploadItem item in uploadItems)
        {
            if (_cts.Token.IsCancellationRequested) { return false; }

            bool isPhotos = DiskFolder.PHOTOS == item.Target;
            List<RemoteFile> remotes = isPhotos ? remotePhotos : remoteMovies;
            if (null == remotes)
            {
                TRequest request = new();
                request.Body.Href = item.Target.GetDescription();
                TResponse response = await Application.ServiceProvider.Instance.Get<IBasicService>()
                    .GetList(request);
                // Unauthorized stops the loop after telling the user; other errors break out of
                // the foreach and the pass returns true, so the next pass retries.
                if (Status.OK != response.Code)
                {
                    if (Status.Unauthorized == response.Code)
                    {
                        LocalNotificationHelper.Notify(XSetting.Strings["mobile.notify.instant.unauthorized"]);
                        return false;
                    }
                    else { break; }
                }

                remotes = RemoteFile.GenerateList(response.Body as string);
                if (isPhotos) { remotePhotos = remotes; }
                else { remoteMovies = remotes; }
            }

            // exists is true when a remote file has the same name, and the upload is then skipped.
            bool exists = false;
            foreach (RemoteFile remote in remotes)
            {
                if (remote.Name.Equals(item.FileName))
                {
                    exists = true;
                    break;
                }
            }
            if (_cts.Token.IsCancellationRequested) { return false; }

            if (!exists)
            {
                // Same rule as for listing: on any non-Unauthorized failure the watermark stays at
                // the last handled item, so this item is queried again next pass.
                Status result = await UploadFile(item);
                if (Status.OK != result)
                {
                    if (Status.Unauthorized == result)
                    {
                        LocalNotificationHelper.Notify(XSetting.Strings["mobile.notify.instant.unauthorized"]);
                        return false;
                    }
                    else { break; }
                }
            }

            // Re-read because the feature may have been disabled meanwhile; writing the watermark
            // then would re-add the key and re-enable it. Returning true leaves the next pass to
            // see -1 and stop.
            long currTicks = await InstantUploadManager.GetStartTicks();
            if (0 > currTicks) { return true; }

            // Advancing to this item's capture time after each success works because items are
            // sorted oldest first. Example: items at 10:00 and 10:05, upload of 10:05 fails; the
            // watermark stays at 10:00 and the strict > query returns 10:05 again.
            if (!await InstantUploadManager.UpdateDB(item.TakenTicks)) { return false; }

            _notificationBuilder.SetContentText(string.Format(XSetting.Strings["common.message.success"],
                    item.FileName, XSetting.Strings["common.opetype.001"]))
                .SetSilent(false)
                .SetLargeIcon(item.Thumbnail);
            (GetSystemService(NotificationService) as NotificationManager)
                .Notify(SERVICE_RUNNING_NOTIFICATION_ID, _notificationBuilder.Build());
            LoggerHelper.Info("Uploaded " + item.FileName);
        }

        return true;
    }

    private List<InstantUploadItem> GetMediaList(long ticks)
    {
        List<InstantUploadItem> result = [];
        // A watermark of 0 queries with threshold 0, so every item with a positive DateTaken
        // qualifies; "DCIM/%" limits results to DCIM and its subfolders.
        foreach (Android.Net.Uri cUri in CONTENT_URIS)
        {
            // DateTaken is in Unix milliseconds, so the local tick watermark is converted using
            // the zone's offset at that time, daylight saving included.
            ICursor cursor = ContentResolver.Query(cUri, PROJECTION,
                $"{MediaStore.IMediaColumns.DateTaken} > ? and {MediaStore.IMediaColumns.RelativePath} like ?",
                [(0 == ticks ? 0 : new DateTimeOffset(new DateTime(ticks, DateTimeKind.Local)).ToUnixTimeMilliseconds()).ToString(),
                "DCIM/%"],
                null);
            try
            {
                if(null != cursor)
                {
                    // DumpCursor writes every row to standard output and restores the cursor
                    // position, so the loop below still starts before the first row.
                    DatabaseUtils.DumpCursor(cursor);
                    int idColumn = cursor.GetColumnIndex(PROJECTION[0]);
                    int displayNameColumn = cursor.GetColumnIndex(PROJECTION[1]);
                    int sizeColumn = cursor.GetColumnIndex(PROJECTION[2]);
                    int mimeTypeColumn = cursor.GetColumnIndex(PROJECTION[3]);
                    int dateTakenColumn = cursor.GetColumnIndex(PROJECTION[4]);
                    while (cursor.MoveToNext())
                    {
                        bool isImage = MimeTypeHelper.MimeTypeIsImage(cursor.GetString(mimeTypeColumn));
                        // DateTaken is UTC milliseconds; converting to local time keeps TakenTicks
                        // on the same clock as the watermark.
                        DateTime dtTaken = DateTimeOffset.FromUnixTimeMilliseconds(cursor.GetLong(dateTakenColumn)).LocalDateTime;
                        long longId = cursor.GetLong(idColumn);
                        // The upload name is a type prefix, the formatted capture time and the
                        // original extension, so it does not depend on the display name.
                        InstantUploadItem item = new()
                        {
                            Uri = ContentUris.WithAppendedId(cUri, longId),
                            TakenTicks = dtTaken.Ticks,
                            FileName = $"{(isImage ? MConstantHelper.PREFIX_IMG : MConstantHelper.PREFIX_VID)}{dtTaken.ToString(MConstantHelper.DATE_PATTERN_FILENAME)}{StringHelper.GetExtension(cursor.GetString(displayNameColumn))}",
                            Size = cursor.GetLong(sizeColumn),
                            Target = isImage ? DiskFolder.PHOTOS : DiskFolder.MOVIES,
                        };
                        item.Thumbnail = ContentResolver.LoadThumbnail(item.Uri, THUMBNAIL_SIZE, null);
                        result.Add(item);
                    }
                }
            }
            finally
            {
                if (null != cursor) { cursor.Dispose(); }
            }
        }

        // Merging image and video results and sorting oldest first is what lets the watermark
        // advance item by item.
        result.Sort((InstantUploadItem a, InstantUploadItem b) => a.TakenTicks.CompareTo(b.TakenTicks));
        return result;
    }

    private async Task<Status> UploadFile(InstantUploadItem item)
    {
        // FileMode.Create overwrites any leftover temp file of the same name.
        string tempFile = Path.Combine(Path.GetTempPath(), item.FileName);
        using (Stream input = ContentResolver.OpenInputStream(item.Uri))
        using (FileStream output = new(tempFile, FileMode.Create, FileAccess.ReadWrite))
        {
            input.CopyTo(output);
        }
        // new DateTime(ticks) has Unspecified kind, which SetLastWriteTime treats as local,
        // matching how TakenTicks was built.
        File.SetLastWriteTime(tempFile, new DateTime(item.TakenTicks));
        TResponse result = await UploadHelper.UploadFile(tempFile, item.Target.GetDescription(), item.FileName);
        File.Delete(tempFile);

        return result.Code;
    }

    private class InstantUploadItem : InstantUploadItemBase
    {
        public Android.Net.Uri Uri { get; set; }

        public Android.Graphics.Bitmap Thumbnail { get; set; }
    }
}
