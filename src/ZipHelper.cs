using ICSharpCode.SharpZipLib.Zip;

namespace ZipOneCode.ZipProvider
{
    public static class ZipHelper
    {
        /// <summary>
        /// Zips the folder with all its subfolders; throws on failure.
        /// </summary>
        public static void CreateZip(string sourceFolder, string zipFile)
        {
            new FastZip().CreateZip(zipFile, sourceFolder, true, null);
        }
    }
}
