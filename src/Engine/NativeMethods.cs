/*
 * Declares the kernel32 entry points for walking a file's NTFS data streams and for reading a
 * volume's cluster geometry, plus the handle value that marks a failed stream search.
 */
using System.Runtime.InteropServices;

namespace DrameRo.FileShredder.Core.Engine;

/// <summary>
/// Windows API calls used by MetadataEraser, made only when running on Windows.
/// </summary>
internal static class NativeMethods
{
    /// <summary>
    /// Equals INVALID_HANDLE_VALUE, which FindFirstStreamW returns when the search fails.
    /// </summary>
    public static readonly IntPtr InvalidHandle = new(-1);

    /// <summary>
    /// cStreamName holds MAX_PATH + 36 characters, such as ":name:$DATA".
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WIN32_FIND_STREAM_DATA
    {
        public long StreamSize;
        /// <summary>
        /// ByValTStr marshals a fixed inline buffer of this many UTF-16 characters, not a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 296)]
        public string cStreamName;
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr FindFirstStreamW(string lpFileName, int infoLevel, out WIN32_FIND_STREAM_DATA lpFindStreamData, int dwFlags);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool FindNextStreamW(IntPtr hFindStream, out WIN32_FIND_STREAM_DATA lpFindStreamData);

    [DllImport("kernel32.dll")]
    public static extern bool FindClose(IntPtr hFindStream);

    /// <summary>
    /// Bytes per cluster is lpSectorsPerCluster times lpBytesPerSector.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool GetDiskFreeSpaceW(string lpRootPathName, out uint lpSectorsPerCluster, out uint lpBytesPerSector, out uint lpNumberOfFreeClusters, out uint lpTotalNumberOfClusters);
}
