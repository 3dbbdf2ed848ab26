/*
 * Shared constants: one hundred as a double, and the root path.
 */
namespace Common.Helpers
{
    public class CConstantHelper
    {
        public const double DOUBLE_HUNDY = 100.0;

        public const string ROOT_DIRECTORY = "/";
    }
}
