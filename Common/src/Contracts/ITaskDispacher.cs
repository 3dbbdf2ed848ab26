namespace Common.Contracts
{
    /// <summary>
    /// Starts the task class that context.Payload.TaskName names, with the context's CTSource.
    /// </summary>
    public interface ITaskDispacher
    {
        bool Dispach(dynamic context);
    }
}
