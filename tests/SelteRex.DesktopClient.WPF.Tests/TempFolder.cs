using System;
using System.IO;

namespace SelteRex.DesktopClient.WPF.Tests
{
    /// <summary>
    /// A new empty folder under the system's temporary folder.
    /// </summary>
    public static class TempFolder
    {
        public static string Create()
        {
            string path = Path.Combine(Path.GetTempPath(), "selterex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
