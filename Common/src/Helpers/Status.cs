/*
 * Result codes; the 2xx and 4xx values match HTTP status numbers, while NG uses 900 outside that
 * range.
 */
namespace Common.Helpers
{
    public enum Status
    {
        OK = 200,
        Cancel = 202,
        OffLine = 400,
        Unauthorized = 401,
        NotFound = 404,
        NG = 900,
    }
}
