/*
 * Converts file and directory names into their stored form.
 */
namespace ICSharpCode.SharpZipLib.Core {
    public interface INameTransform {
        string TransformFile(string name);
        string TransformDirectory(string name);
    }
}
