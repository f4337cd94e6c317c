/*
 * Builds ZipEntry objects for files and directories; the useFileSystem overloads choose whether to
 * consult the disk, and NameTransform converts the names.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace ICSharpCode.SharpZipLib.Zip {
    public interface IEntryFactory {
        ZipEntry MakeFileEntry(string fileName);
        ZipEntry MakeFileEntry(string fileName, bool useFileSystem);
        ZipEntry MakeDirectoryEntry(string directoryName);
        ZipEntry MakeDirectoryEntry(string directoryName, bool useFileSystem);

        INameTransform NameTransform {
            get;
            set;
        }
    }
}
