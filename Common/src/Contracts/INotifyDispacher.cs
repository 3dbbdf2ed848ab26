/*
 * Contract exposing one Dispach call over any object, returning a bool.
 */
namespace Common.Contracts
{
    public interface INotifyDispacher
    {
        bool Dispach(object data);
    }
}
