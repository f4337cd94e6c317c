/*
 * Whether Zip64 extensions are never, always or selectively written.
 */
namespace ICSharpCode.SharpZipLib.Zip {
    public enum UseZip64 {
        Off = 0,
        On = 1,
		Dynamic = 2,
    }
}
