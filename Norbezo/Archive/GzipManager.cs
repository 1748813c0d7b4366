using ICSharpCode.SharpZipLib.Zip;

namespace Norbezo.Archive
{
    /// <summary>
    /// Unpacks archives
    /// </summary>
    public static class GzipManager
    {
        /// <summary>
        /// Extracts a zip file into a folder, overwriting the files already there
        /// </summary>
        /// <param name="zipPath">The zip file</param>
        /// <param name="outFolder">The folder to extract into, created when missing</param>
        /// <param name="password">The zip's password, or null</param>
        public static void ExtractZipFile(string zipPath, string outFolder, string password)
        {
            new FastZip { Password = password }.ExtractZip(zipPath, outFolder, null);
        }
    }
}
