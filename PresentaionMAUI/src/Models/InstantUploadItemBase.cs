/*
 * Carries one upload candidate's name, byte size, destination folder and capture time in ticks.
 */
using Common.Helpers;

namespace Presentaion.MAUI.Models;

public abstract class InstantUploadItemBase
{
    public string FileName { get; set; }

    public long Size { get; set; }

    public DiskFolder Target { get; set; }

    public long TakenTicks { get; set; }
}
