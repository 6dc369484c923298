/*
 * Defines three passes in the order the constructor adds them to the inherited list: random bytes,
 * then zeros, then random bytes again.
 */
namespace DrameRo.FileShredder.Core.Algorithms;

public sealed class DoD5220_22MAlgorithm : ShredAlgorithmBase
{
    public override string Id => "dod-5220.22-m";
    public override string DisplayName => "DoD 5220.22-M (3 passes)";
    public override string Description => "Random, then 0x00, then random.";

    public DoD5220_22MAlgorithm()
    {
        _passes.Add(new ShredPass(ShredPatternType.Random));
        _passes.Add(new ShredPass(ShredPatternType.Zero));
        _passes.Add(new ShredPass(ShredPatternType.Random));
    }
}
