/*
 * These integration tests run background tasks through the task dispatcher against the disk server
 * the tests start, and also check event text masking and HTTP retries. Each task test builds a
 * dynamic context whose Payload names a task class and whose Body carries inputs and callbacks. It
 * dispatches that context through Run and blocks until the task's completion callback fires. Task
 * tests call Boot.SignIn first and check results directly in the server's data folder through
 * Boot.OnServer.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Application;
using Application.Infrastructure.ApiPool;
using Application.Infrastructure.EventBus;
using Common.Commands;
using Common.Contracts;
using Common.Helpers;
using Common.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Common
{
    public class TasksTests
    {
        /// <summary>
        /// Dispatches the task class by name, as the code does, and waits for its OnCompleted.
        /// </summary>
        private static object Run(string task, Action<dynamic> fill, CancellationTokenSource source = null, Action started = null)
        {
            // This stays null for SyncTask, because that task's completion callback carries no
            // status.
            object result = null;
            var done = new ManualResetEventSlim();
            dynamic context = new ExpandoObject();
            // A caller-supplied source lets a test set a deadline and later check whether it
            // fired.
            context.CTSource = source ?? new CancellationTokenSource();
            context.Payload = new ExpandoObject();
            context.Payload.TaskName = "Common.Tasks." + task;
            context.Payload.Body = new ExpandoObject();
            fill(context.Payload.Body);
            // SyncTask completes through a plain Action, while the other tasks report a Status, so
            // the two branches register different delegate shapes.
            if (task == "SyncTask")
                context.Payload.Body.OnCompleted = (Action)(() => done.Set());
            else
                context.Payload.Body.OnCompleted = (Action<Status>)(code => { result = code; done.Set(); });
            Assert.True(ServiceProvider.Instance.Get<ITaskDispacher>().Dispach(context));
            // This runs on the test thread after dispatch returns, while the task may still be
            // running, so a test can act on a task in flight.
            started?.Invoke();
            // The 60-second ceiling makes a hung task fail the test instead of stalling the run.
            Assert.True(done.Wait(60000));
            return result;
        }

        [Fact]
        public void UploadAndDownloadTasksMoveTheFileAndReportProgress()
        {
            Boot.SignIn();
            var folder = Boot.NewFolder("tasks");
            var local = Path.Combine(Boot.DataPath, "task-up.bin");
            var bytes = new byte[700 * 1024];
            // The fixed seed gives the same 700 KiB of content on every run.
            new Random(5).NextBytes(bytes);
            File.WriteAllBytes(local, bytes);
            // Only the latest current count is kept, so the check below requires the final report
            // to equal the full 716,800 bytes (700 × 1024).
            long progress = 0;
            Assert.Equal(Status.OK, Run("UploadTask", b => { b.Local = local; b.Href = folder; b.Alias = "up.bin"; b.UpdateProgress = (Action<long, long>)((t, c) => progress = c); }));
            Assert.Equal(bytes.Length, progress);
            Assert.Equal(bytes, File.ReadAllBytes(Boot.OnServer(folder + "/up.bin")));

            var item = RemoteFile.FromHref(folder + "/up.bin");
            var target = Path.Combine(Boot.DataPath, "task-down.bin");
            progress = 0;
            // The download is given the server's own size and modified time, read back through
            // RemoteFile.
            Assert.Equal(Status.OK, Run("DownloadTask", b => { b.Href = item.Href; b.Size = item.Size; b.Timestamp = item.DateModified; b.Local = target; b.UpdateProgress = (Action<long, long>)((t, c) => progress = c); }));
            Assert.Equal(bytes, File.ReadAllBytes(target));
            Assert.True(progress > 0);
        }

        [Fact]
        public void CopyTaskCompletesWhenTheLastFileIsAtTheDestination()
        {
            Boot.SignIn();
            var folder = Boot.NewFolder("copytask");
            Boot.Upload(folder + "/src/A/1.txt", new byte[1]);
            // The last item's path holds the source path a second time.
            Boot.Upload(folder + "/src" + folder + "/src.txt", new byte[2]);
            // The 12-second token doubles as a deadline, and the check below shows the copy
            // finished before the token fired.
            var source = new CancellationTokenSource(TimeSpan.FromSeconds(12));
            Assert.Equal(Status.OK, Run("CopyTask", b => { b.Srcpath = folder + "/src"; b.Destpath = folder + "/dest"; }, source));
            Assert.False(source.IsCancellationRequested);
            // The destination keeps the full relative path, so the repeated folder segment also
            // appears under dest.
            Assert.True(File.Exists(Boot.OnServer(folder + "/dest" + folder + "/src.txt")));
        }

        [Fact]
        public void TaskDispacherRefusesATaskNameThatNamesNoType()
        {
            // Only a task name is set, because the test checks refusal of a name with no matching
            // type.
            dynamic context = new ExpandoObject();
            context.Payload = new ExpandoObject();
            context.Payload.TaskName = "Common.Tasks.NoSuchTask";
            Assert.False(ServiceProvider.Instance.Get<ITaskDispacher>().Dispach(context));
        }

        [Fact]
        public void SyncTaskSyncsBothWaysAndASecondRunTransfersNothing()
        {
            Boot.SignIn();
            // A fresh GUID-named folder keeps each run's local files apart.
            var local = Directory.CreateDirectory(Path.Combine(Boot.DataPath, "sync-" + Guid.NewGuid().ToString("N"))).FullName;
            void Sync()
            {
                // The root pass lists when the folder's time differs from the start time, to the second.
                Directory.SetLastWriteTime(local, DateTime.Now.AddMinutes(-1));
                Run("SyncTask", b => { b.LocalSyncBase = local; b.AccountId = 0; });
            }
            Boot.Upload("/Sync/remote.txt", new byte[] { 1, 2 });
            File.WriteAllText(Path.Combine(local, "local.txt"), "local");
            Directory.CreateDirectory(Path.Combine(local, "dir"));
            File.WriteAllText(Path.Combine(local, "dir", "inner.txt"), "inner");

            // The first pass brings remote.txt down and sends local.txt and dir/inner.txt up,
            // subfolder included.
            Sync();
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(local, "remote.txt")));
            Assert.Equal("local", File.ReadAllText(Boot.OnServer("/Sync/local.txt")));
            Assert.Equal("inner", File.ReadAllText(Boot.OnServer("/Sync/dir/inner.txt")));

            // One file is deleted on each side to show that deletions propagate both ways on the
            // next pass.
            File.Delete(Path.Combine(local, "local.txt"));
            RemoteFile.FromHref("/Sync/remote.txt").Delete().Wait();
            Sync();
            Assert.False(File.Exists(Boot.OnServer("/Sync/local.txt")));
            Assert.False(File.Exists(Path.Combine(local, "remote.txt")));

            // The number of entries in the history's "items" array serves as the count of
            // transfers made.
            int Operations() => JObject.Parse((string)ServiceProvider.Instance.Get<IGetOpeHisListCommand>().Execute(new TRequest()).Result.Body)["items"].Count();
            var before = Operations();
            // Write times are captured so the third pass can be shown to rewrite no local file.
            var times = Directory.GetFiles(local, "*", SearchOption.AllDirectories).Select(File.GetLastWriteTime).ToList();
            Sync();
            // An unchanged history count means the pass with nothing to do recorded no operations.
            Assert.Equal(before, Operations());
            Assert.Equal(times, Directory.GetFiles(local, "*", SearchOption.AllDirectories).Select(File.GetLastWriteTime));
        }

        [Fact]
        public void CancelTaskCommandStopsARunningTaskByItsThreadId()
        {
            Boot.SignIn();
            var local = Path.Combine(Boot.DataPath, "task-cancel.bin");
            // The 2 MiB size keeps the upload running long enough to be caught mid-transfer.
            File.WriteAllBytes(local, new byte[2 * 1024 * 1024]);
            var running = new ManualResetEventSlim();
            var gate = new ManualResetEventSlim();
            var folder = Boot.NewFolder("cancel");
            var result = Run("UploadTask", b =>
            {
                b.Local = local;
                b.Href = folder;
                b.Alias = "c.bin";
                // The first progress report parks the upload thread on gate, which holds the task
                // open until the cancel request has been sent.
                b.UpdateProgress = (Action<long, long>)((t, c) => { running.Set(); gate.Wait(); });
            }, started: () =>
            {
                Assert.True(running.Wait(10000));
                // The running upload is found among the pool's active works by its task name, and
                // its ThreadId is the key the cancel command takes.
                var work = Assert.Single(ThreadPoolHelper.GrapWorksOfTask(), w => w.Context.Payload.TaskName == "Common.Tasks.UploadTask");
                var request = new TRequest();
                request.Body.ThreadId = work.ThreadId;
                Assert.Equal(Status.OK, ServiceProvider.Instance.Get<ICancelTaskCommand>().Execute(request).Result.Code);
                // The gate is released only after the cancel returns OK, so the upload resumes
                // into a cancelled state.
                gate.Set();
            });
            // Cancelling reports Status.Cancel through OnCompleted and leaves no partial file on
            // the server.
            Assert.Equal(Status.Cancel, result);
            Assert.False(File.Exists(Boot.OnServer(folder + "/c.bin")));
        }

        [Fact]
        public void EventPackageMasksPasswordsInItsText()
        {
            dynamic payload = new ExpandoObject();
            payload.TaskName = "Login";
            payload.Body = new ExpandoObject();
            payload.Body.Name = "alice";
            payload.Body.NewPassword = "secret";
            var package = new EventPackage { Payload = payload };
            var text = package.ToString();
            Assert.Contains("Body.Name: alice", text);
            // The masked value is always eight asterisks, so the text does not reveal the
            // password's length.
            Assert.Contains("Body.NewPassword: ********", text);
            Assert.DoesNotContain("secret", text);
            // Reading Id twice must give the same value, so the id is not regenerated on each
            // access.
            Assert.Equal(package.Id, package.Id);
        }

        [Fact]
        public void ApiClientRetriesAFailedPostWithTheSameBody()
        {
            var handler = new FailingOnceHandler();
            var client = new ApiClient(handler);
            // A non-seekable stream means the body cannot be rewound after the first send reads
            // it.
            var content = new StreamContent(new OneWayStream(Encoding.UTF8.GetBytes("name=demo")));
            Assert.Equal(HttpStatusCode.OK, client.PostAsync("http://127.0.0.1/api", content).Result.StatusCode);
            // Both tries carry the full body, so the retry succeeds even though the stream could
            // be read only once.
            Assert.Equal(new[] { "name=demo", "name=demo" }, handler.Bodies);
        }

        /// <summary>
        /// A memory stream that reports itself as non-seekable, so the content cannot be rewound.
        /// </summary>
        private class OneWayStream : MemoryStream
        {
            public OneWayStream(byte[] bytes) : base(bytes) { }

            public override bool CanSeek => false;
        }

        /// <summary>
        /// Sends the body as a socket does, then fails the first try as a dropped connection.
        /// </summary>
        private class FailingOnceHandler : HttpMessageHandler
        {
            public List<string> Bodies { get; } = new List<string>();

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var sent = new MemoryStream();
                // Copying the whole content consumes the request stream the way a real send would.
                await request.Content.CopyToAsync(sent);
                Bodies.Add(Encoding.UTF8.GetString(sent.ToArray()));
                // Only the first call throws, which simulates a dropped connection the client must
                // retry.
                if (Bodies.Count == 1) throw new HttpRequestException("connection reset");
                return new HttpResponseMessage(HttpStatusCode.OK);
            }
        }
    }
}
