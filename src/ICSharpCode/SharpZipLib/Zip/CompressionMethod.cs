/*
 * Compression method codes as stored in ZIP entry headers.
 */
namespace ICSharpCode.SharpZipLib.Zip {
    public enum CompressionMethod {
        Stored = 0,
        Deflated = 8,
        Deflate64 = 9,
        BZip2 = 11,
        WinZipAES = 99,
    }
}
