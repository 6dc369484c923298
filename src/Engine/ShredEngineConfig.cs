/*
 * Holds the engine settings: the number of workers, the buffer size for writes and pooling (8 MiB
 * by default), and whether to stop after each item.
 */
namespace DrameRo.FileShredder.Core.Engine;

public sealed class ShredEngineConfig
{
    /// <summary>
    /// The default is 80% of the processors, rounded down: 8 processors give 6 workers, and a
    /// single processor still gets 1.
    /// </summary>
    public int MaxDegreeOfParallelism { get; set; } = Math.Max(1, (int)Math.Floor(Environment.ProcessorCount * 0.8));
    public int BufferSizeBytes { get; set; } = 8 * 1024 * 1024;

    public bool StopAfterCurrentFile { get; set; }
}
