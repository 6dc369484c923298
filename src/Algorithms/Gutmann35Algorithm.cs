/*
 * Defines 35 passes in the order they are added: four random passes, then 27 passes that each
 * repeat one fixed byte, then four more random passes.
 */
namespace DrameRo.FileShredder.Core.Algorithms;

public sealed class Gutmann35Algorithm : ShredAlgorithmBase
{
    public override string Id => "gutmann-35";
    public override string DisplayName => "Gutmann (35 passes)";
    public override string Description => "4 random + 27 specific patterns + 4 random (theoretical maximum coverage).";

    public Gutmann35Algorithm()
    {
        // 1-4
        _passes.Add(new ShredPass(ShredPatternType.Random));
        _passes.Add(new ShredPass(ShredPatternType.Random));
        _passes.Add(new ShredPass(ShredPatternType.Random));
        _passes.Add(new ShredPass(ShredPatternType.Random));

        // 5-31: 27 patterns, applied as 1-byte repeats on the buffer.
        AddPattern(0x55); AddPattern(0xAA); AddPattern(0x92); AddPattern(0x49);
        AddPattern(0x24); AddPattern(0x6D); AddPattern(0xB6); AddPattern(0xDB);
        AddPattern(0x33); AddPattern(0xCC); AddPattern(0x5A); AddPattern(0xA5);
        AddPattern(0x66); AddPattern(0x99); AddPattern(0x00); AddPattern(0xFF);
        AddPattern(0x11); AddPattern(0x22); AddPattern(0x44); AddPattern(0x88);
        AddPattern(0x13); AddPattern(0x31); AddPattern(0xC3); AddPattern(0x3C);
        AddPattern(0xF0); AddPattern(0x0F); AddPattern(0x96);

        // 32-35
        _passes.Add(new ShredPass(ShredPatternType.Random));
        _passes.Add(new ShredPass(ShredPatternType.Random));
        _passes.Add(new ShredPass(ShredPatternType.Random));
        _passes.Add(new ShredPass(ShredPatternType.Random));
    }

    /// <summary>
    /// Wraps one byte in a one-element pattern, which the overwrite repeats across the whole
    /// buffer, so every byte written in that pass has this value.
    /// </summary>
    private void AddPattern(byte b)
    {
        _passes.Add(new ShredPass(ShredPatternType.Pattern, new[] { b }));
    }
}
