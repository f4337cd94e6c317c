/*
 * Single predicate deciding whether a scanned name is accepted.
 */
namespace ICSharpCode.SharpZipLib.Core {
    public interface IScanFilter {
        bool IsMatch(string name);
    }
}
