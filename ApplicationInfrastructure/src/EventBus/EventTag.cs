/*
 * Tags that sort events: default, error, notify or task.
 */
namespace Application.Infrastructure.EventBus
{
    public enum EventTag
    {
        Default,
        Error,
        Notify,
        Task,
    }
}
