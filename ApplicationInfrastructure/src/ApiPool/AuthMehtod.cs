namespace Application.Infrastructure.ApiPool
{
    public enum AuthMehtod
    {
        None,
        Basic,
        Token,
    }
}
