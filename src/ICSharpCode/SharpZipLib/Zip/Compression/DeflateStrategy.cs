/*
 * Deflate tuning modes, numbered as in the zlib strategy parameter.
 */
namespace ICSharpCode.SharpZipLib.Zip.Compression {
    public enum DeflateStrategy {
        Default = 0,
        Filtered = 1,
        HuffmanOnly = 2,
    }
}
