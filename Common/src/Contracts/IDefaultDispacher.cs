/*
 * Contract with one Dispach call that takes any object and returns a bool.
 */
namespace Common.Contracts
{
    public interface IDefaultDispacher
    {
        bool Dispach(object data);
    }
}
