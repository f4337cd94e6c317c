using ICSharpCode.SharpZipLib.Core;

namespace ICSharpCode.SharpZipLib.Zip {
    /// <summary>
    /// Builds the tagged-data object that matches the given tag.
    /// </summary>
    internal interface ITaggedDataFactory {
        /// <summary>
        /// Create a <see cref="ITaggedData">tagged data</see> object.
        /// </summary>
        /// <param name="tag">The tag id.</param>
        /// <param name="data">The raw vaue to be used for construction.</param>
        /// <param name="offset">The offset to begin reading data from.</param>
        /// <param name="count">The count of bytes to read.</param>
        ITaggedData Create(short tag, byte[] data, int offset, int count);
    }
}
