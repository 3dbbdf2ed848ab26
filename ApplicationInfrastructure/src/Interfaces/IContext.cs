/*
 * A context that carries a dynamically typed Body.
 */
namespace Application.Interfaces
{
    public interface IContext
    {
        dynamic Body { get; set; }
    }
}
