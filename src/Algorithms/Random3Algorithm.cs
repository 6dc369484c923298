/*
 * Defines three random passes; the engine refills the buffer with new cryptographic random data
 * for every chunk of every pass, so no pass reuses earlier bytes.
 */
namespace DrameRo.FileShredder.Core.Algorithms;

public sealed class Random3Algorithm : ShredAlgorithmBase
{
    public override string Id => "random-3";
    public override string DisplayName => "Random Overwrite (3 passes)";
    public override string Description => "Three independent passes with random data (different seeds).";

    public Random3Algorithm()
    {
        _passes.Add(new ShredPass(ShredPatternType.Random));
        _passes.Add(new ShredPass(ShredPatternType.Random));
        _passes.Add(new ShredPass(ShredPatternType.Random));
    }
}
