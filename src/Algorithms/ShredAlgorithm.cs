/*
 * Models an algorithm as an ordered list of passes, each a fill type with an optional byte
 * pattern; subclasses fill the protected list in their constructors, and the engine reads Passes
 * and PassCount.
 */
using System.Collections.ObjectModel;

namespace DrameRo.FileShredder.Core.Algorithms;

public sealed class ShredPass
{
    public ShredPatternType Type { get; }
    public byte[]? Pattern { get; }

    public ShredPass(ShredPatternType type, byte[]? pattern = null)
    {
        Type = type;
        Pattern = pattern;
    }
}

public interface IShredAlgorithm
{
    string Id { get; }
    string DisplayName { get; }
    int PassCount { get; }
    IReadOnlyList<ShredPass> Passes { get; }

    string Description { get; }
}

public enum ShredPatternType
{
    Zero,
    One,
    Random,
    Pattern
}

public abstract class ShredAlgorithmBase : IShredAlgorithm
{
    public abstract string Id { get; }
    public abstract string DisplayName { get; }
    public abstract string Description { get; }

    /// <summary>
    /// Each read wraps the live list in a new read-only view, so callers see the current passes but
    /// cannot add to them.
    /// </summary>
    public IReadOnlyList<ShredPass> Passes => new ReadOnlyCollection<ShredPass>(_passes);
    public int PassCount => _passes.Count;

    protected readonly List<ShredPass> _passes = new();
}
