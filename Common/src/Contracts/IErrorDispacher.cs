/*
 * Contract whose single Dispach call takes any object and returns a bool.
 */
namespace Common.Contracts
{
    public interface IErrorDispacher
    {
        bool Dispach(object data);
    }
}
