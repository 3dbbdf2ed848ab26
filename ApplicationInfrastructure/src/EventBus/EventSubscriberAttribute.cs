/*
 * Marker attribute with no members, carrying no data of its own.
 */
namespace Application.Infrastructure.EventBus {
    public class EventSubscriberAttribute : System.Attribute {
    }
}
