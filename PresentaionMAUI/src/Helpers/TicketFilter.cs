/*
 * Three filter values with default ordinals; ALL is zero, so it is the default.
 */
namespace Presentaion.MAUI.Helpers;

public enum TicketFilter
{
    ALL,
    FOLDER,
    FILE
}
