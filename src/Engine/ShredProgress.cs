namespace DrameRo.FileShredder.Core.Engine;

/// <summary>
/// Snapshot sent on each write chunk of a file, and after each file of a folder; Item is the live
/// object, so its fields may change after the event is raised.
/// </summary>
public readonly struct ShredProgress
{
    public ShredProgress(ShredItem item, double totalProgress01, double mbPerSec, TimeSpan? eta)
    {
        Item = item;
        TotalProgress01 = totalProgress01;
        MbPerSec = mbPerSec;
        Eta = eta;
    }

    public ShredItem Item { get; }
    public double TotalProgress01 { get; }
    public double MbPerSec { get; }
    public TimeSpan? Eta { get; }
}
