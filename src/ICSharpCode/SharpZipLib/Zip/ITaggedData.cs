/*
 * Typed block of ZIP extra data, identified by TagID.
 */
namespace ICSharpCode.SharpZipLib.Zip {
    public interface ITaggedData {
        short TagID { get; }
        void SetData(byte[] data, int offset, int count);
        byte[] GetData();
    }
}
