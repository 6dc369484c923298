using System.Security.Cryptography;

namespace DrameRo.FileShredder.Core.Engine;

public sealed class MetadataEraser
{
    /// <summary>
    /// Deletes each named alternate data stream of the file; the unnamed ::$DATA stream is the file
    /// itself and stays. Streams exist only on NTFS, so elsewhere there is nothing to remove. Any
    /// failure is ignored.
    /// </summary>
    public Task RemoveADSAsync(string filePath, CancellationToken ct = default)
    {
        if (!OperatingSystem.IsWindows()) return Task.CompletedTask;
        try
        {
            var streams = new List<string>();
            var handle = NativeMethods.FindFirstStreamW(filePath, 0, out var data, 0);
            if (handle == NativeMethods.InvalidHandle) return Task.CompletedTask;
            try
            {
                do
                {
                    if (data.cStreamName != "::$DATA")
                        streams.Add(data.cStreamName);
                } while (NativeMethods.FindNextStreamW(handle, out data));
            }
            finally
            {
                NativeMethods.FindClose(handle);
            }

            foreach (var stream in streams)
                File.Delete(filePath + stream);
        }
        catch
        {
            // ignore
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Overwrites the slack between the end of the file and the end of its last cluster with zeros,
    /// then sets the length back, so the file's bytes and length are unchanged. An empty file, or
    /// one that already ends on a cluster boundary, is not touched. Any failure is ignored.
    /// </summary>
    public Task CleanClusterTipsAsync(string filePath, CancellationToken ct = default)
    {
        try
        {
            long clusterSize = 4096;
            if (OperatingSystem.IsWindows() &&
                NativeMethods.GetDiskFreeSpaceW(Path.GetPathRoot(Path.GetFullPath(filePath))!, out var sectorsPerCluster, out var bytesPerSector, out _, out _))
                clusterSize = (long)sectorsPerCluster * bytesPerSector;

            using var fs = new FileStream(filePath, FileMode.Open, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough);
            var length = fs.Length;
            var tip = length % clusterSize;
            if (tip == 0) return Task.CompletedTask;

            fs.Position = length;
            fs.Write(new byte[clusterSize - tip]);
            fs.Flush(true);
            fs.SetLength(length);
        }
        catch
        {
            // ignore
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Replaces a symbolic link or junction with an empty plain file or folder of the same name, so
    /// the link's target is no longer recorded; the target itself is left alone. Any failure is
    /// ignored.
    /// </summary>
    public Task RemoveReparsePointsAsync(string filePath, CancellationToken ct = default)
    {
        try
        {
            var attrs = File.GetAttributes(filePath);
            if (!attrs.HasFlag(FileAttributes.ReparsePoint)) return Task.CompletedTask;

            if (attrs.HasFlag(FileAttributes.Directory))
            {
                // Without recursion only the link is removed, never the target's contents.
                Directory.Delete(filePath);
                Directory.CreateDirectory(filePath);
            }
            else
            {
                File.Delete(filePath);
                File.Create(filePath).Dispose();
            }
        }
        catch
        {
            // ignore
        }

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
