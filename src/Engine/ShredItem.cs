namespace DrameRo.FileShredder.Core.Engine;

public enum ShredStage
{
    Queued,
    Scanning,
    Overwrite,
    Metadata,
    Finalize,
    Done,
    Skipped,
    Error
}

/// <summary>
/// Mutable per-item state, shared by reference with event handlers as the worker updates it.
/// </summary>
public sealed class ShredItem
{
    public string Path { get; init; } = string.Empty;
    public bool IsDirectory { get; init; }
    public long SizeBytes { get; set; }

    public ShredStage Stage { get; set; } = ShredStage.Queued;
    public ShredStatus Status { get; set; } = ShredStatus.Queued;

    /// <summary>
    /// Fraction done, from 0 to 1, updated as the overwrite goes; 1.0 when the item completes.
    /// </summary>
    public double Progress01 { get; set; } // 0..1
    public string? Message { get; set; }
}

public enum ShredStatus
{
    Queued,
    Running,
    Completed,
    Skipped,
    Error
}
