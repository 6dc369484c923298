/*
 * Checks the registry's order, ids and pass sequences, and its case-insensitive lookup.
 */
using DrameRo.FileShredder.Core.Algorithms;

namespace DrameRo.FileShredder.Core.Tests;

public class AlgorithmRegistryTests
{
    /// <summary>
    /// Renders passes as a compact string: one letter per zero, all-ones or random pass, and the
    /// first byte in hex plus a space for any fixed-pattern pass.
    /// </summary>
    private static string Sequence(IShredAlgorithm a) =>
        string.Concat(a.Passes.Select(p => p.Type switch
        {
            ShredPatternType.Zero => "0",
            ShredPatternType.One => "F",
            ShredPatternType.Random => "R",
            _ => p.Pattern![0].ToString("X2") + " ",
        }));

    [Fact]
    public void All_HoldsTheSixAlgorithmsInOrderWithTheirPasses()
    {
        // Twenty-seven fixed patterns; with four random passes on each side they make the 35
        // passes checked below.
        var gutmannPatterns = "55 AA 92 49 24 6D B6 DB 33 CC 5A A5 66 99 00 FF 11 22 44 88 13 31 C3 3C F0 0F 96 ";
        var expected = new[]
        {
            ("zero", "0"),
            ("nist-sp800-88", "R"),
            ("random-3", "RRR"),
            ("dod-5220.22-m", "R0R"),
            ("schneier-7", "RF0R0FR"),
            ("gutmann-35", "RRRR" + gutmannPatterns + "RRRR"),
        };

        Assert.Equal(expected, AlgorithmRegistry.All.Select(a => (a.Id, Sequence(a))));
        Assert.Equal(35, AlgorithmRegistry.FindById("gutmann-35")!.PassCount);
    }

    [Fact]
    public void FindById_IgnoresCaseAndReturnsNullForAnUnknownId()
    {
        // Index 3 is the DoD entry, so a mixed-case id must return that same instance.
        Assert.Same(AlgorithmRegistry.All[3], AlgorithmRegistry.FindById("DoD-5220.22-M"));
        Assert.Null(AlgorithmRegistry.FindById("no-such-algorithm"));
    }
}
