/*
 * A unit of work that runs against a dynamic context and returns a bool.
 */
namespace Application.Interfaces
{
    public interface IWork
    {
        bool Run(dynamic context);
    }
}
