/*
 * Defines a single pass that fills the whole file with 0x00, writing one buffer-sized chunk at a
 * time.
 */
namespace DrameRo.FileShredder.Core.Algorithms;

public sealed class ZeroFillAlgorithm : ShredAlgorithmBase
{
    public override string Id => "zero";
    public override string DisplayName => "Zero Fill (1 pass)";
    public override string Description => "Writes 0x00 to the entire file once.";

    public ZeroFillAlgorithm()
    {
        _passes.Add(new ShredPass(ShredPatternType.Zero));
    }
}
