/*
 * Running checksum: Reset clears it, each Update feeds bytes, Value reads it.
 */
namespace ICSharpCode.SharpZipLib.Checksums {
    public interface IChecksum {
        long Value { get; }

        void Reset();
        void Update(int value);
        void Update(byte[] buffer);
        void Update(byte[] buffer, int offset, int count);
    }
}
