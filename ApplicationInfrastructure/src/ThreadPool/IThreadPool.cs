/*
 * Starts work items from a callback and a context, and looks them up by thread id.
 */
using System.Collections.Generic;
using System.Threading;

namespace Application.Infrastructure.ThreadPool
{
    public interface IThreadPool
    {
        Work AddWorkItem(WaitCallback callback, dynamic context);
        Work GetWork(int threadId);
        List<Work> GetWorks();
    }
}
