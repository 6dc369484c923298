/*
 * Builds one shared, read-only list of the six shredding algorithms on first access and finds an
 * algorithm by its Id.
 */
namespace DrameRo.FileShredder.Core.Algorithms;

public static class AlgorithmRegistry
{
    private static readonly Lazy<IReadOnlyList<IShredAlgorithm>> _all = new(() =>
        new List<IShredAlgorithm>
        {
            new ZeroFillAlgorithm(),
            new NistSp800_88Algorithm(),
            new Random3Algorithm(),
            new DoD5220_22MAlgorithm(),
            new Schneier7Algorithm(),
            new Gutmann35Algorithm(),
        }.AsReadOnly());

    public static IReadOnlyList<IShredAlgorithm> All => _all.Value;

    /// <summary>
    /// Returns the first algorithm whose Id matches ignoring case, so "ZERO" finds the zero-fill
    /// algorithm; it returns null when nothing matches, including for a null id.
    /// </summary>
    public static IShredAlgorithm? FindById(string id)
    {
        foreach (var a in All)
            if (string.Equals(a.Id, id, StringComparison.OrdinalIgnoreCase))
                return a;
        return null;
    }
}
