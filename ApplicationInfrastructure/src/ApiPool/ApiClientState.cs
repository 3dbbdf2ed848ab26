/*
 * The two states an API client can be in: idle or busy.
 */
namespace Application.Infrastructure.ApiPool
{
    public enum ApiClientState
    {
        Idle,
        Busy,
    }
}
