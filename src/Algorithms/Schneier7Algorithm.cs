/*
 * Defines seven passes that run in the order added: random, all 0xFF (the One type), zeros,
 * random, zeros, all 0xFF, random, each rewriting the whole file.
 */
namespace DrameRo.FileShredder.Core.Algorithms;

public sealed class Schneier7Algorithm : ShredAlgorithmBase
{
    public override string Id => "schneier-7";
    public override string DisplayName => "Schneier (7 passes)";
    public override string Description => "Random, 0xFF, 0x00, Random, 0x00, 0xFF, Random.";

    public Schneier7Algorithm()
    {
        _passes.Add(new ShredPass(ShredPatternType.Random));
        _passes.Add(new ShredPass(ShredPatternType.One));
        _passes.Add(new ShredPass(ShredPatternType.Zero));
        _passes.Add(new ShredPass(ShredPatternType.Random));
        _passes.Add(new ShredPass(ShredPatternType.Zero));
        _passes.Add(new ShredPass(ShredPatternType.One));
        _passes.Add(new ShredPass(ShredPatternType.Random));
    }
}
