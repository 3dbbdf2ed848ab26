/*
 * Marker interface with no members, implemented by the services.
 */
namespace Application.Interfaces
{
    public interface IService
    {
    }
}
