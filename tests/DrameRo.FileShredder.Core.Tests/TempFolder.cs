namespace DrameRo.FileShredder.Core.Tests;

/// <summary>
/// Gives each test its own temporary folder and removes it afterwards.
/// </summary>
public abstract class TempFolder : IDisposable
{
    protected readonly string Dir = Directory.CreateTempSubdirectory("shredder-tests-").FullName;

    protected string WriteFile(string name, int length)
    {
        var path = Path.Combine(Dir, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, Enumerable.Repeat((byte)0xAB, length).ToArray());
        return path;
    }

    public void Dispose() => Directory.Delete(Dir, true);
}
