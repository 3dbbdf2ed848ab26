/*
 * Three cache states; values start at zero, so default(CacheStatus) is CACHE.
 */
namespace Common.Helpers
{
    public enum CacheStatus
    {
        CACHE = 0,
        OLD_CACHE = 1,
        NOT_CACHE = 2,
    }
}
