/*
 * Byte size units, numbered implicitly 0 to 6 in ascending order from B to EB.
 */
namespace Common.Helpers
{
    public enum SizeUnits
    {
        B,
        KB,
        MB,
        GB,
        TB,
        PB,
        EB
    }
}
