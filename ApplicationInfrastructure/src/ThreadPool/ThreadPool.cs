using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Application.Core;

namespace Application.Infrastructure.ThreadPool
{
    /// <summary>
    /// Runs each work item on a background thread of its own and keeps it findable by that
    /// thread's id until it ends.
    /// </summary>
    [Autofac(true)]
    public class ThreadPool : IThreadPool
    {
        private readonly ConcurrentDictionary<int, Work> _works = new ConcurrentDictionary<int, Work>();

        public Work AddWorkItem(WaitCallback callback, dynamic context)
        {
            var work = new Work { Context = context };
            var thread = new Thread(() =>
            {
                try
                {
                    callback(work.Context);
                }
                finally
                {
                    _works.TryRemove(work.ThreadId, out _);
                }
            }) { IsBackground = true };
            work.ThreadId = thread.ManagedThreadId;
            _works[work.ThreadId] = work;
            thread.Start();
            return work;
        }

        public Work GetWork(int threadId) => _works.TryGetValue(threadId, out var work) ? work : null;

        public List<Work> GetWorks() => _works.Values.ToList();
    }
}
