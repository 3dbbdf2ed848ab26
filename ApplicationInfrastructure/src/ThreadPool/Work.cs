namespace Application.Infrastructure.ThreadPool
{
    /// <summary>
    /// One queued work item: the thread that runs it and the context it was queued with
    /// (CTSource to cancel it, Payload with TaskName and Body).
    /// </summary>
    public class Work
    {
        public int ThreadId { get; set; }
        public dynamic Context { get; set; }
    }
}
