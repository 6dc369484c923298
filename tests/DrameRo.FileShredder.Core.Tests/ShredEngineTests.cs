/*
 * Drives ShredEngine end to end on temp files, recording every item update with the stage it had
 * at that moment and every progress report, then checking stages, statuses, progress figures and
 * what stays on disk. Cases cover a single file, a folder tree, missing and locked inputs,
 * stopping after the current file, and cancellation.
 */
using System.Diagnostics;
using DrameRo.FileShredder.Core.Algorithms;
using DrameRo.FileShredder.Core.Engine;

namespace DrameRo.FileShredder.Core.Tests;

public class ShredEngineTests : TempFolder
{
    /// <summary>
    /// The stage is copied when each event fires, since the item reported later may carry a newer
    /// stage.
    /// </summary>
    private readonly List<(ShredItem Item, ShredStage Stage)> _updates = new();
    private readonly List<ShredProgress> _progress = new();

    private ShredEngine NewEngine(bool stopAfterCurrentFile = false)
    {
        // A 4096-byte buffer makes chunk counts predictable, and one worker keeps items in queue
        // order.
        var engine = new ShredEngine(new ShredEngineConfig
        {
            BufferSizeBytes = 4096,
            MaxDegreeOfParallelism = 1,
            StopAfterCurrentFile = stopAfterCurrentFile,
        });
        engine.ItemUpdated += (_, item) => _updates.Add((item, item.Stage));
        engine.Progress += (_, p) => _progress.Add(p);
        return engine;
    }

    /// <summary>
    /// Latest update for that path, whose item shows the final status.
    /// </summary>
    private ShredItem ItemOf(string path) => _updates.Last(u => u.Item.Path == path).Item;

    [Fact]
    public async Task ShredsAFile_ThroughEveryStage_OverwritingItsBytes()
    {
        var file = WriteFile("a.bin", 10000);
        var link = Path.Combine(Dir, "a.link");
        // A hard link shares the file's data, so it still shows the overwritten bytes after the
        // file itself is deleted; ln makes this test Unix-only.
        Process.Start("ln", new[] { file, link }).WaitForExit();
        var engine = NewEngine();

        engine.Enqueue(file, false);
        await engine.StartAsync(AlgorithmRegistry.FindById("zero")!);

        Assert.False(File.Exists(file));
        Assert.Equal(
            new[] { ShredStage.Scanning, ShredStage.Overwrite, ShredStage.Metadata, ShredStage.Finalize, ShredStage.Done },
            _updates.Select(u => u.Stage));
        Assert.Equal(ShredStatus.Completed, ItemOf(file).Status);
        Assert.Equal(1.0, ItemOf(file).Progress01);
        Assert.Equal(new byte[10000], File.ReadAllBytes(link));
        // 10000 bytes in 4096-byte chunks is 4096 + 4096 + 1808, three writes for the single zero
        // pass, expected as one report each.
        Assert.Equal(3, _progress.Count);
        Assert.All(_progress, p => Assert.True(p.MbPerSec > 0));
        Assert.Equal(TimeSpan.Zero, _progress[^1].Eta);
    }

    [Fact]
    public async Task ShredsAFolder_ReportingProgressAfterEachFile()
    {
        WriteFile("tree/a.bin", 5000);
        WriteFile("tree/sub/b.bin", 100);
        WriteFile("tree/sub/deeper/c.bin", 0);
        Directory.CreateDirectory(Path.Combine(Dir, "tree/empty"));
        var tree = Path.Combine(Dir, "tree");
        var engine = NewEngine();

        engine.Enqueue(tree, true);
        await engine.StartAsync(AlgorithmRegistry.FindById("random-3")!);

        Assert.False(Directory.Exists(tree));
        Assert.Equal(ShredStatus.Completed, ItemOf(tree).Status);
        // One report after each of the three files, including the empty one.
        Assert.Equal(3, _progress.Count);
        Assert.All(_progress, p => Assert.Same(ItemOf(tree), p.Item));
        Assert.Equal(1.0, _progress[^1].TotalProgress01);
    }

    [Fact]
    public async Task MissingAndLockedFiles_EndSkippedAndError_AsDoesTheirFolder_AndTheNextFileIsStillShredded()
    {
        var missing = Path.Combine(Dir, "missing.bin");
        var locked = WriteFile("tree/locked.bin", 100);
        var next = WriteFile("next.bin", 100);
        var tree = Path.Combine(Dir, "tree");
        var engine = NewEngine();
        engine.Enqueue(missing, false);
        engine.Enqueue(locked, false);
        engine.Enqueue(next, false);
        engine.Enqueue(tree, true);

        // FileShare.None holds the file open with no sharing for the whole run, so the engine
        // cannot open it.
        using (new FileStream(locked, FileMode.Open, FileAccess.Read, FileShare.None))
            await engine.StartAsync(AlgorithmRegistry.FindById("zero")!);

        Assert.Equal(ShredStatus.Skipped, ItemOf(missing).Status);
        Assert.Equal("File not found.", ItemOf(missing).Message);
        Assert.Equal(ShredStatus.Error, ItemOf(locked).Status);
        Assert.False(string.IsNullOrEmpty(ItemOf(locked).Message));
        Assert.True(File.Exists(locked));
        Assert.False(File.Exists(next));
        // The folder holds the locked file, so it ends in Error too.
        Assert.Equal(ShredStatus.Error, ItemOf(tree).Status);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task StopAfterCurrent_LeavesTheSecondFileInPlace(bool setInConfig)
    {
        var first = WriteFile("first.bin", 100);
        var second = WriteFile("second.bin", 100);
        var engine = NewEngine(stopAfterCurrentFile: setInConfig);
        if (!setInConfig)
            engine.ItemUpdated += (_, item) => { if (item.Stage == ShredStage.Overwrite) engine.RequestStopAfterCurrent(); };
        engine.Enqueue(first, false);
        engine.Enqueue(second, false);

        await engine.StartAsync(AlgorithmRegistry.FindById("zero")!);

        Assert.False(File.Exists(first));
        Assert.True(File.Exists(second));
    }

    [Fact]
    public async Task CancellingDuringTheOverwrite_SkipsTheItemAndKeepsTheFile()
    {
        var file = WriteFile("a.bin", 20000);
        using var cts = new CancellationTokenSource();
        var engine = NewEngine();
        // Cancels on the first progress report, which for 20000 bytes comes well before the last
        // of its five chunks.
        engine.Progress += (_, _) => cts.Cancel();

        engine.Enqueue(file, false);
        await engine.StartAsync(AlgorithmRegistry.FindById("zero")!, cts.Token);

        Assert.Equal(ShredStatus.Skipped, ItemOf(file).Status);
        Assert.True(File.Exists(file));
    }
}
