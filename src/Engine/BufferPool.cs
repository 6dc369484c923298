/*
 * Reuses byte buffers of one fixed size across threads: Rent takes a stored buffer or allocates a
 * new one, and Return keeps only buffers of that size.
 */
using System.Collections.Concurrent;

namespace DrameRo.FileShredder.Core.Engine;

internal sealed class BufferPool : IDisposable
{
    private readonly int _bufferSize;
    private readonly ConcurrentBag<byte[]> _bag = new();

    public BufferPool(int bufferSize)
    {
        _bufferSize = bufferSize;
    }

    public byte[] Rent()
    {
        if (_bag.TryTake(out var b))
            return b;

        // Leaving the contents uninitialized works here because each pass fills the buffer, or the
        // chunk about to be written, before any write.
        return GC.AllocateUninitializedArray<byte>(_bufferSize, pinned: false);
    }

    public void Return(byte[] buffer)
    {
        if (buffer.Length != _bufferSize) return;
        _bag.Add(buffer);
    }

    public void Dispose()
    {
        while (_bag.TryTake(out _)) { }
    }
}
