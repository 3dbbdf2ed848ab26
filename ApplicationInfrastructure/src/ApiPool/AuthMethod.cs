/*
 * How a request authenticates: not at all, basic, or token.
 */
namespace Application.Infrastructure.ApiPool
{
    public enum AuthMethod
    {
        None,
        Basic,
        Token,
    }
}
