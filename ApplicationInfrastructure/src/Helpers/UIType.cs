/*
 * The UI the app runs under: common or one platform.
 */
namespace Application.Helpers
{
    public enum UIType
    {
        Common,
        Windows,
        Macintosh,
        Android,
        Iphone,
    }
}
