using System.Diagnostics;
using System.IO;

namespace SelteRex.DesktopClient.WPF
{
    public static class VideoFileInfo
    {
        /// <summary>
        /// Takes one frame of the video at the given time ("10s") and size ("256*256") with the
        /// ffmpeg program (at ffmpegPath, or on PATH when that is ""), into
        /// &lt;folder&gt;\Images\&lt;name&gt;_GetPicFromVideo.jpg. Returns that file, or "" when no frame came.
        /// </summary>
        public static string GetPicFromVideo(string videoPath, string folder, string size, string time, string ffmpegPath)
        {
            string imageFolder = Path.Combine(folder, Constants.ImageFolderName);
            string picture = Path.Combine(imageFolder, Path.GetFileNameWithoutExtension(videoPath) + "_GetPicFromVideo.jpg");
            try
            {
                Directory.CreateDirectory(imageFolder);
                ProcessStartInfo info = new ProcessStartInfo(ffmpegPath == "" ? "ffmpeg" : ffmpegPath,
                    "-y -ss " + time + " -i \"" + videoPath + "\" -frames:v 1 -s " + size.Replace('*', 'x') + " \"" + picture + "\"");
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit(30000);
                }
            }
            catch (System.Exception)
            {
                return "";
            }
            return File.Exists(picture) ? picture : "";
        }
    }
}
