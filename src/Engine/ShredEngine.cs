/*
 * Runs queued files and folders through a shredding pipeline on several parallel workers that
 * share one queue, one buffer pool and an in-progress counter. Each file has its read-only and
 * system attributes cleared, is overwritten once per pass of the chosen algorithm, is cleaned by
 * MetadataEraser (streams, cluster slack, links, timestamps) and is then deleted. A folder goes
 * through the same steps for every file inside it and is then deleted recursively. ItemUpdated
 * reports stage changes and Progress reports byte counts, both raised on worker threads. Workers
 * exit once the queue is empty and nothing is in progress, so items must be enqueued before
 * StartAsync or while it is still running.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using DrameRo.FileShredder.Core.Algorithms;

namespace DrameRo.FileShredder.Core.Engine;

public sealed class ShredEngine
{
    private readonly ShredEngineConfig _config;
    private readonly BufferPool _pool;
    private readonly MetadataEraser _metadata = new();

    private readonly ConcurrentQueue<ShredItem> _queue = new();
    /// <summary>
    /// Set by RequestStopAfterCurrent, or after each item when StopAfterCurrentFile is on. Workers
    /// read it only between items, so it never interrupts an item that is already running.
    /// </summary>
    private volatile bool _stopAfterCurrent;
    /// <summary>
    /// Counts the items being processed across all workers and is changed only with Interlocked. An
    /// idle worker keeps polling instead of exiting while this count is above zero.
    /// </summary>
    private int _inProgress;

    public event EventHandler<ShredProgress>? Progress;
    public event EventHandler<ShredItem>? ItemUpdated;

    public ShredEngine(ShredEngineConfig? config = null)
    {
        _config = config ?? new ShredEngineConfig();
        _pool = new BufferPool(_config.BufferSizeBytes);
    }

    /// <summary>
    /// Can be called while workers are running; a worker that is still polling picks up the new
    /// item on its next check, which comes every 50 ms.
    /// </summary>
    public void Enqueue(string path, bool isDirectory)
    {
        _queue.Enqueue(new ShredItem
        {
            Path = path,
            IsDirectory = isDirectory,
            Stage = ShredStage.Queued,
            Status = ShredStatus.Queued
        });
    }

    public void RequestStopAfterCurrent() => _stopAfterCurrent = true;

    /// <summary>
    /// Starts at least one worker, even when the configured count is 0, and every worker drains the
    /// same queue with the same algorithm. If the token is already cancelled, Task.Run yields
    /// cancelled tasks and WhenAll rethrows.
    /// </summary>
    public async Task StartAsync(IShredAlgorithm algorithm, CancellationToken cancellationToken = default)
    {
        int dop = Math.Max(1, _config.MaxDegreeOfParallelism);
        var workers = new List<Task>(dop);
        for (int i = 0; i < dop; i++)
            workers.Add(Task.Run(() => WorkerAsync(algorithm, cancellationToken), cancellationToken));

        await Task.WhenAll(workers);
    }

    private async Task WorkerAsync(IShredAlgorithm algorithm, CancellationToken ct)
    {
        // The loop ends on a stop request, on cancellation, or when the queue is empty and no item
        // is in progress.
        while (!_stopAfterCurrent && !ct.IsCancellationRequested)
        {
            if (!_queue.TryDequeue(out var item))
            {
                // Give producers a chance and exit if nothing is coming.
                if (Volatile.Read(ref _inProgress) == 0 && _queue.IsEmpty)
                    break;

                // If the token is cancelled during this wait, Task.Delay throws outside the
                // per-item try, so the worker ends cancelled and StartAsync rethrows.
                await Task.Delay(50, ct).ConfigureAwait(false);
                continue;
            }

            // The counter is incremented before any work so that idle workers wait for this item,
            // and the finally always decrements it.
            Interlocked.Increment(ref _inProgress);
            try
            {
                item.Status = ShredStatus.Running;
                item.Stage = ShredStage.Scanning;
                ItemUpdated?.Invoke(this, item);

                if (item.IsDirectory)
                {
                    // ShredDirectoryAsync catches every exception, cancellation included, so a
                    // cancelled folder ends as Error rather than Skipped. The loop then exits on
                    // the token check. The continue still runs the finally.
                    await ShredDirectoryAsync(item, algorithm, ct).ConfigureAwait(false);
                    continue;
                }

                var fi = new FileInfo(item.Path);
                // A file that disappeared after it was enqueued is marked Skipped, not Error.
                if (!fi.Exists)
                {
                    item.Status = ShredStatus.Skipped;
                    item.Stage = ShredStage.Skipped;
                    item.Message = "File not found.";
                    ItemUpdated?.Invoke(this, item);
                    continue;
                }

                // The size is read once, and the overwrite writes exactly this many bytes in every
                // pass.
                item.SizeBytes = fi.Length;

                // Remove read-only / system attributes so the overwrite and deletion can succeed.
                try
                {
                    var attrs = File.GetAttributes(item.Path);
                    attrs &= ~FileAttributes.ReadOnly;
                    attrs &= ~FileAttributes.System;
                    File.SetAttributes(item.Path, attrs);
                }
                catch
                {
                    // ignore – best effort
                }

                item.Stage = ShredStage.Overwrite;
                ItemUpdated?.Invoke(this, item);

                // These values are per item and captured by the callback, so MB/s and ETA describe
                // only this file.
                long written = 0;
                var stopwatch = Stopwatch.StartNew();
                await OverwriteFileAsync(item.Path, fi.Length, algorithm, (progress01, chunk) =>
                {
                    written += chunk;
                    ReportProgress(item, progress01, written, stopwatch);
                }, ct).ConfigureAwait(false);

                item.Stage = ShredStage.Metadata;
                ItemUpdated?.Invoke(this, item);

                // Every cleanup step runs while the path still exists, before the delete, and each
                // step ignores its own failures. Only a failed overwrite or delete fails the item.
                await _metadata.RemoveADSAsync(item.Path, ct).ConfigureAwait(false);
                await _metadata.CleanClusterTipsAsync(item.Path, ct).ConfigureAwait(false);
                await _metadata.RemoveReparsePointsAsync(item.Path, ct).ConfigureAwait(false);
                await _metadata.RandomizeTimestampsAndNameAsync(item.Path, ct).ConfigureAwait(false);

                item.Stage = ShredStage.Finalize;
                ItemUpdated?.Invoke(this, item);

                // If the delete throws, the item ends as Error even though its contents were
                // already overwritten.
                File.Delete(item.Path);

                item.Stage = ShredStage.Done;
                item.Status = ShredStatus.Completed;
                item.Progress01 = 1.0;
                ItemUpdated?.Invoke(this, item);
            }
            catch (OperationCanceledException)
            {
                // Cancellation marks the current item Skipped and ends this worker; other workers
                // see the same token at their next check.
                item.Status = ShredStatus.Skipped;
                item.Stage = ShredStage.Skipped;
                ItemUpdated?.Invoke(this, item);
                break;
            }
            catch (Exception ex)
            {
                // Any other failure marks only this item as Error, and the worker continues with
                // the next queued item.
                item.Status = ShredStatus.Error;
                item.Stage = ShredStage.Error;
                item.Message = ex.Message;
                ItemUpdated?.Invoke(this, item);
            }
            finally
            {
                Interlocked.Decrement(ref _inProgress);
                // With StopAfterCurrentFile set, the first item finished by any worker raises the
                // flag, so each worker completes at most its current item.
                if (_config.StopAfterCurrentFile) _stopAfterCurrent = true;
            }
        }
    }

    /// <summary>
    /// The folder pipeline shreds the folder's contents, cleans the folder's streams, link and
    /// timestamps without the cluster-tip step, clears attributes, and then deletes the tree. Every
    /// exception is caught here and recorded on the item.
    /// </summary>
    private async Task ShredDirectoryAsync(ShredItem item, IShredAlgorithm algorithm, CancellationToken ct)
    {
        try
        {
            item.Stage = ShredStage.Overwrite;
            ItemUpdated?.Invoke(this, item);

            await ShredDirectoryContentsAsync(item, algorithm, ct).ConfigureAwait(false);

            item.Stage = ShredStage.Metadata;
            ItemUpdated?.Invoke(this, item);

            await _metadata.RemoveADSAsync(item.Path, ct).ConfigureAwait(false);
            await _metadata.RemoveReparsePointsAsync(item.Path, ct).ConfigureAwait(false);
            await _metadata.RandomizeTimestampsAndNameAsync(item.Path, ct).ConfigureAwait(false);

            item.Stage = ShredStage.Finalize;
            ItemUpdated?.Invoke(this, item);

            try
            {
                var attrs = File.GetAttributes(item.Path);
                attrs &= ~FileAttributes.ReadOnly;
                attrs &= ~FileAttributes.System;
                File.SetAttributes(item.Path, attrs);
            }
            catch { }

            // Recursive delete removes the folders the per-file pass could not remove.
            Directory.Delete(item.Path, true);

            item.Stage = ShredStage.Done;
            item.Status = ShredStatus.Completed;
            item.Progress01 = 1.0;
            ItemUpdated?.Invoke(this, item);
        }
        catch (Exception ex)
        {
            item.Status = ShredStatus.Error;
            item.Stage = ShredStage.Error;
            item.Message = ex.Message;
            ItemUpdated?.Invoke(this, item);
        }
    }

    /// <summary>
    /// Shreds the files one at a time. A failure on one file, such as a locked file, is thrown only
    /// after the remaining files are processed.
    /// </summary>
    private async Task ShredDirectoryContentsAsync(ShredItem item, IShredAlgorithm algorithm, CancellationToken ct)
    {
        var directoryPath = item.Path;
        // A missing folder yields no file work. The later recursive delete then throws
        // DirectoryNotFoundException, which marks the item Error.
        if (!Directory.Exists(directoryPath)) return;

        // enumerate all files recursively
        var files = Directory.GetFiles(directoryPath, "*", SearchOption.AllDirectories);
        var totalFiles = files.Length;
        var processedFiles = 0;
        long written = 0;
        var stopwatch = Stopwatch.StartNew();
        Exception? failure = null;

        foreach (var filePath in files)
        {
            // A cancellation thrown inside a file's overwrite is caught below as that file's
            // failure; this check then stops the loop before the next file.
            ct.ThrowIfCancellationRequested();
            try
            {
                var fi = new FileInfo(filePath);
                if (fi.Exists)
                {
                    try
                    {
                        var attrs = File.GetAttributes(filePath);
                        attrs &= ~FileAttributes.ReadOnly;
                        attrs &= ~FileAttributes.System;
                        File.SetAttributes(filePath, attrs);
                    }
                    catch { }

                    // The fraction passed to the callback is ignored and only the bytes are
                    // summed, because folder progress is reported per file below.
                    await OverwriteFileAsync(filePath, fi.Length, algorithm, (_, chunk) => written += chunk, ct).ConfigureAwait(false);
                    await _metadata.RemoveADSAsync(filePath, ct).ConfigureAwait(false);
                    await _metadata.CleanClusterTipsAsync(filePath, ct).ConfigureAwait(false);
                    await _metadata.RemoveReparsePointsAsync(filePath, ct).ConfigureAwait(false);
                    await _metadata.RandomizeTimestampsAndNameAsync(filePath, ct).ConfigureAwait(false);

                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                // keep the first per-file error and continue
                failure ??= ex;
            }

            processedFiles++;
            // Progress counts files, not bytes. With 4 files, each one processed adds 0.25,
            // whether it was shredded, skipped or failed.
            var dirProgress = totalFiles > 0 ? (double)processedFiles / totalFiles : 0.0;
            ReportProgress(item, dirProgress, written, stopwatch);
        }

        // After deleting files, try to remove empty directories deepest-first
        try
        {
            // Sorting by path length puts every child before its parent, since a child's path
            // extends its parent's. Each folder is removed only if it is empty by the time it is
            // reached.
            var subdirs = Directory.GetDirectories(directoryPath, "*", SearchOption.AllDirectories)
                                   .OrderByDescending(d => d.Length);
            foreach (var d in subdirs)
            {
                try
                {
                    if (Directory.Exists(d) && !Directory.EnumerateFileSystemEntries(d).Any())
                    {
                        Directory.Delete(d);
                    }
                }
                catch { }
            }
        }
        catch { }

        // A file that was not shredded fails the folder, so the recursive delete never removes it.
        if (failure != null) throw failure;
    }

    /// <summary>
    /// Sets the item's progress and raises Progress with the speed and remaining time of the item's
    /// overwrite so far; the ETA is null while nothing is done, and zero at the end.
    /// </summary>
    private void ReportProgress(ShredItem item, double progress01, long bytesWritten, Stopwatch stopwatch)
    {
        item.Progress01 = progress01;
        var elapsed = stopwatch.Elapsed;
        // When no time has elapsed, this gives NaN for zero bytes and infinity for any bytes
        // written.
        var mbPerSec = bytesWritten / (1024.0 * 1024.0) / elapsed.TotalSeconds;
        // Worked example: a fraction of 0.25 after 10 s gives 10 × 0.75 / 0.25, so the ETA is 30
        // s.
        TimeSpan? eta = progress01 > 0 ? elapsed * ((1 - progress01) / progress01) : null;
        Progress?.Invoke(this, new ShredProgress(item, progress01, mbPerSec, eta));
    }

    private async Task OverwriteFileAsync(
        string path,
        long length,
        IShredAlgorithm algorithm,
        Action<double, long> reportProgress,
        CancellationToken ct)
    {
        // FileShare.None keeps other handles out across all passes, and FileMode.Open throws if
        // the file is gone by now. WriteThrough asks the OS to send writes to the device instead
        // of holding them in its cache.
        await using var fs = new FileStream(
            path,
            FileMode.Open,
            FileAccess.Write,
            FileShare.None,
            bufferSize: _config.BufferSizeBytes,
            options: FileOptions.WriteThrough | FileOptions.SequentialScan);

        // Each open file gets one buffer from the shared pool, and the finally returns it even on
        // cancellation or failure.
        var buffer = _pool.Rent();
        try
        {
            // This total is the divisor for the fraction; a 10 MiB file with 3 passes gives 30
            // MiB. An empty file never enters the write loop, so it never reaches the division.
            long totalToWrite = length * Math.Max(1, algorithm.PassCount);
            long totalWritten = 0;

            foreach (var pass in algorithm.Passes)
            {
                // Each pass rewinds to offset 0 and writes exactly the original length, so the
                // file's size stays the same.
                fs.Position = 0;
                long remaining = length;

                // Fixed fills happen once per pass because the same buffer is written for every
                // chunk. Random has no case here because it is refilled per chunk below.
                switch (pass.Type)
                {
                    case ShredPatternType.Zero:
                        Array.Clear(buffer, 0, buffer.Length);
                        break;
                    case ShredPatternType.One:
                        Array.Fill<byte>(buffer, 0xFF);
                        break;
                    case ShredPatternType.Pattern:
                        {
                            var pat = pass.Pattern;
                            // A pattern is tiled across the buffer: for {0x92, 0x49, 0x24}, byte i
                            // is pat[i % 3]. A null or empty pattern falls back to zeros.
                            if (pat != null && pat.Length > 0)
                            {
                                for (int i = 0; i < buffer.Length; i++)
                                    buffer[i] = pat[i % pat.Length];
                            }
                            else
                            {
                                Array.Clear(buffer, 0, buffer.Length);
                            }
                        }
                        break;
                }

                while (remaining > 0)
                {
                    ct.ThrowIfCancellationRequested();

                    // The chunk never exceeds the buffer length, so the cast fits in int. A 10 MiB
                    // file with the default 8 MiB buffer is written as 8 MiB and then 2 MiB.
                    int chunk = (int)Math.Min(buffer.Length, remaining);
                    if (pass.Type == ShredPatternType.Random)
                    {
                        // Cryptographically-secure randomness per chunk.
                        System.Security.Cryptography.RandomNumberGenerator.Fill(buffer.AsSpan(0, chunk));
                    }

                    await fs.WriteAsync(buffer.AsMemory(0, chunk), ct).ConfigureAwait(false);
                    remaining -= chunk;
                    totalWritten += chunk;

                    var progress01 = Math.Min(1.0, (double)totalWritten / totalToWrite);
                    reportProgress(progress01, chunk);
                }

                // The flush pushes this pass's bytes out of the FileStream buffer before the next
                // pass rewinds and overwrites them.
                await fs.FlushAsync(ct).ConfigureAwait(false);
            }
        }
        finally
        {
            _pool.Return(buffer);
        }
    }
}
