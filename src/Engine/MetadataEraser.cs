using System.Security.Cryptography;

namespace DrameRo.FileShredder.Core.Engine;

public sealed class MetadataEraser
{
    public Task RemoveADSAsync(string filePath, CancellationToken ct = default)
    {
        return Task.CompletedTask;
    }

    public Task CleanClusterTipsAsync(string filePath, CancellationToken ct = default)
    {
        return Task.CompletedTask;
    }

    public Task RemoveReparsePointsAsync(string filePath, CancellationToken ct = default)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sets all three timestamps to one random day from 0 to 3649 days before now, keeping the
    /// current time of day. Any failure is ignored.
    /// </summary>
    public Task RandomizeTimestampsAndNameAsync(string filePath, CancellationToken ct = default)
    {
        // Best-effort: obscure timestamps.
        try
        {
            var fi = new FileInfo(filePath);
            if (!fi.Exists) return Task.CompletedTask;

            var now = DateTime.Now;
            // The upper bound is exclusive, so the largest offset is 3649 days.
            var days = RandomNumberGenerator.GetInt32(0, 365 * 10);
            var t = now.AddDays(-days);
            fi.CreationTime = t;
            fi.LastAccessTime = t;
            fi.LastWriteTime = t;
        }
        catch
        {
            // ignore
        }

        return Task.CompletedTask;
    }
}
