/*
 * Defines a single pass that overwrites the file once with bytes from the engine's cryptographic
 * random generator.
 */
namespace DrameRo.FileShredder.Core.Algorithms;

public sealed class NistSp800_88Algorithm : ShredAlgorithmBase
{
    public override string Id => "nist-sp800-88";
    public override string DisplayName => "NIST SP800-88 (1 pass)";
    public override string Description => "Single pass with cryptographically secure random data.";

    public NistSp800_88Algorithm()
    {
        _passes.Add(new ShredPass(ShredPatternType.Random));
    }
}
