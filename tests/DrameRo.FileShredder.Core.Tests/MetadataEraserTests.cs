/*
 * Exercises MetadataEraser on real files in a temp folder: timestamp randomising, cluster-tip
 * cleaning and link removal.
 */
using DrameRo.FileShredder.Core.Engine;

namespace DrameRo.FileShredder.Core.Tests;

public class MetadataEraserTests : TempFolder
{
    private readonly MetadataEraser _eraser = new();

    [Fact]
    public async Task RandomizeTimestamps_PutsAllThreeTimesOnOneDayWithinTenYears()
    {
        var file = WriteFile("t.bin", 10);

        await _eraser.RandomizeTimestampsAndNameAsync(file);

        var fi = new FileInfo(file);
        // Only the dates are compared, so the three times may differ within that day.
        Assert.Equal(fi.LastWriteTime.Date, fi.CreationTime.Date);
        Assert.Equal(fi.LastWriteTime.Date, fi.LastAccessTime.Date);
        Assert.InRange(fi.LastWriteTime, DateTime.Now.AddYears(-10), DateTime.Now);
    }

    /// <summary>
    /// The expectations fit a 4096-byte cluster: 5000 bytes leave a 3192-byte tip, while 8192 bytes
    /// fill two clusters exactly.
    /// </summary>
    [Theory]
    [InlineData(5000, true)]
    [InlineData(8192, false)]
    public async Task CleanClusterTips_KeepsLengthAndBytes_WritingOnlyWhenThereIsATip(int length, bool written)
    {
        var file = WriteFile("tip.bin", length);
        var old = new DateTime(2020, 1, 1);
        // A known past write time shows whether the eraser wrote to the file at all.
        File.SetLastWriteTime(file, old);

        await _eraser.CleanClusterTipsAsync(file);

        // Whether or not a tip was cleaned, the file still holds exactly its original 0xAB bytes.
        Assert.Equal(Enumerable.Repeat((byte)0xAB, length), File.ReadAllBytes(file));
        Assert.Equal(written, File.GetLastWriteTime(file) != old);
    }

    [Fact]
    public async Task RemoveReparsePoints_ReplacesLinksWithEmptyPlainEntriesAndLeavesTargets()
    {
        var target = WriteFile("target.bin", 100);
        var targetDir = Path.GetDirectoryName(WriteFile("targetDir/inside.bin", 100))!;
        var fileLink = File.CreateSymbolicLink(Path.Combine(Dir, "fileLink"), target).FullName;
        var dirLink = Directory.CreateSymbolicLink(Path.Combine(Dir, "dirLink"), targetDir).FullName;

        // Each link is passed itself, not its target, so the targets' sizes below show they were
        // not followed.
        await _eraser.RemoveReparsePointsAsync(fileLink);
        await _eraser.RemoveReparsePointsAsync(dirLink);

        Assert.Null(new FileInfo(fileLink).LinkTarget);
        Assert.Equal(0, new FileInfo(fileLink).Length);
        Assert.Null(new DirectoryInfo(dirLink).LinkTarget);
        Assert.Empty(Directory.EnumerateFileSystemEntries(dirLink));
        Assert.Equal(100, new FileInfo(target).Length);
        Assert.Equal(100, new FileInfo(Path.Combine(targetDir, "inside.bin")).Length);
    }
}
