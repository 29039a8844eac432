/*
 * Translates between full file paths on disk and the short relative paths used in /img/ and
 * /video/ URLs, and loads images through them. The GetShort methods encode a path as its drive
 * letter plus one or two underscores and the part from images/ or records/ on, or prefix an FTP
 * path with ftp_. GetAbsoluteFilePath reverses this, and the loaders use it to read local files or
 * download ftp_ paths through FTPController. A placeholder image in the application directory can
 * stand in when a file is missing.
 */
using System;
using System.Drawing;
using System.IO;
using ObdeNix.Common.Controllers;

namespace ObdeNix.ALPR.WebServer.Helpers
{
    public class WebServerHelper
    {
        public const string RootDataDirName = "ObdeNix_ALPR_Data";
        public const string ImageDataDirName = "images";
        public const string RecordDataDirName = "records";
        public const string BookmarkDataDirName = "bookmarks";
        public static string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Placeholder image used when a file cannot be found; both loaders check that it exists
        /// before using it.
        /// </summary>
        private static string _noImgFileName = Path.Combine(BaseDirectory, "WebServer.Images/no-img.jpg");

        public static Image LoadLocalImageFromRelativePath(string relativePath, out string fileName)
        {
            fileName = null;
            if (relativePath.StartsWith("ftp_"))
            {
                // Substring(4) drops the ftp_ prefix; a failed download gives a blank 200x200
                // bitmap rather than null.
                byte[] arr = FTPController.Instance.DownloadFileFTP(relativePath.Substring(4));
                if (arr == null)
                {
                    return new Bitmap(200, 200);
                }
                // With validateImageData set to true, corrupt downloaded data throws here instead
                // of producing a broken Image.
                return Image.FromStream(new MemoryStream(arr), false, true);
            }

            // fileName stays null for ftp_ paths. For local paths it keeps the resolved path even
            // when the placeholder or a blank bitmap is returned.
            fileName = GetAbsoluteFilePath(relativePath);

            if (fileName != null && File.Exists(fileName))
            {
                return Image.FromFile(fileName);
            }

            if (File.Exists(_noImgFileName))
            {
                return Image.FromFile(_noImgFileName);
            }
            else
            {
                return new Bitmap(200, 200);
            }
        }

        public static byte[] LoadLocalImageByteArrayFromRelativePath(string relativePath, out DateTime lastModifierTime, bool returnDefault = false)
        {
            if (relativePath.StartsWith("ftp_"))
            {
                // FTP data carries no modification time here, so local current time is reported,
                // whereas local files found on disk report their UTC write time.
                lastModifierTime = DateTime.Now;
                var ret = FTPController.Instance.DownloadFileFTP(relativePath.Substring(4));
                // The placeholder is used only when the download failed and returnDefault is set;
                // otherwise a null result is passed on.
                if (ret == null && returnDefault && File.Exists(_noImgFileName))
                {
                    return File.ReadAllBytes(_noImgFileName);
                }
                return ret;
            }

            lastModifierTime = DateTime.Now;
            var fileName = GetAbsoluteFilePath(relativePath);
            if (fileName != null && File.Exists(fileName))
            {
                lastModifierTime = File.GetLastWriteTimeUtc(fileName);
                return File.ReadAllBytes(fileName);
            }

            // Without returnDefault a missing file yields null, which ImageController turns into
            // Not Found.
            if (returnDefault && File.Exists(_noImgFileName))
            {
                return File.ReadAllBytes(_noImgFileName);
            }

            return null;
        }

        public static string GetAbsoluteFilePath(string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                return null;
            }

            relativePath = relativePath.Trim();
            // Rejects anything shorter than 10 characters after trimming, e.g. c_a.jpg with 7
            // characters returns null.
            if (relativePath.Length < 10)
            {
                return null;
            }

            if (relativePath.StartsWith("ftp_"))
            {
                // ftp_ paths resolve to the remote path itself, not to a local file.
                return relativePath.Substring(4);
            }

            // Character 0 is the drive letter and character 1 is skipped unchecked. In
            // c_images/a.jpg the file part is images/a.jpg, which resolves under BaseDirectory. In
            // d__images/a.jpg it is _images/a.jpg, whose leading underscore selects
            // D:\ObdeNix_ALPR_Data\images/a.jpg.
            string dirLetter = relativePath.Substring(0, 1);
            var fileRelativePath = relativePath.Substring(2);

            if (fileRelativePath.StartsWith("_"))
            {
                return CombineInsideDir(Path.Combine(dirLetter.ToUpper() + ":" + Path.DirectorySeparatorChar, RootDataDirName), fileRelativePath.Substring(1));
            }

            return CombineInsideDir(BaseDirectory, fileRelativePath);
        }

        /// <summary>
        /// Path of the file under the folder; null when the relative path leads out of the folder
        /// </summary>
        private static string CombineInsideDir(string dir, string relativePath)
        {
            var path = Path.Combine(dir, relativePath);
            // Adding the trailing separator makes a sibling such as ...Data2 fail the prefix test
            // against ...Data\; a path that climbs out with .. gives null.
            var dirFullPath = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(dirFullPath, StringComparison.Ordinal) ? path : null;
        }

        public static string GetShortLocalImagePath(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
                return fullPath;

            // The first character is taken as the drive letter, e.g. D:\... gives d.
            string dirLetter = fullPath.Substring(0, 1).ToLower();
            
            // Both separators and mixed forms are tried, and the last occurrence wins if images
            // appears more than once.
            int i = fullPath.LastIndexOf("/images/");
            if (i == -1)
                i = fullPath.LastIndexOf("\\images\\");
            if (i == -1)
                i = fullPath.LastIndexOf("/images\\");
            if (i == -1)
                i = fullPath.LastIndexOf("\\images/");

            if (i == -1)
                return fullPath;

            // i + 1 skips the leading separator so the short path starts at images. With
            // BaseDirectory C:\App\, C:\App\images\x\a.jpg becomes c_images/x/a.jpg, while
            // D:\ObdeNix_ALPR_Data\images\a.jpg becomes d__images/a.jpg.
            var shortPath = fullPath.Substring(i + 1);
            if (fullPath.StartsWith(BaseDirectory))
            {
                shortPath = dirLetter + "_" + shortPath;
            }
            else
            {
                shortPath = dirLetter + "__" + shortPath;
            }

            return shortPath.Replace("\\", "/");
        }

        public static string GetShortFTPImagePath(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
                return fullPath;

            // GetAbsoluteFilePath strips this prefix again for paths of 10 or more characters.
            return "ftp_" + fullPath;
        }

        public static string GetShortLocalVideoPath(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
                return fullPath;

            // Same encoding as images but anchored at records, e.g. C:\App\records\v.mp4 under
            // BaseDirectory C:\App\ becomes c_records/v.mp4.
            string dirLetter = fullPath.Substring(0, 1).ToLower();

            int i = fullPath.LastIndexOf("/records/");
            if (i == -1)
                i = fullPath.LastIndexOf("\\records\\");
            if (i == -1)
                i = fullPath.LastIndexOf("/records\\");
            if (i == -1)
                i = fullPath.LastIndexOf("\\records/");

            // A path with no records folder is returned unchanged.
            if (i == -1)
                return fullPath;

            var shortPath = fullPath.Substring(i + 1);
            if (fullPath.StartsWith(BaseDirectory))
            {
                shortPath = dirLetter + "_" + shortPath;
            }
            else
            {
                shortPath = dirLetter + "__" + shortPath;
            }

            return shortPath.Replace("\\", "/");
        }

        public static string GetStorageLocalDataRootDir(string partitionRootPath)
        {
            // The separator is appended first so a bare drive works, e.g. E: gives
            // E:\ObdeNix_ALPR_Data.
            var partitionWithDataPath = Path.Combine(partitionRootPath + Path.DirectorySeparatorChar, RootDataDirName);
            if (!Directory.Exists(partitionWithDataPath))
            {
                try
                {
                    Directory.CreateDirectory(partitionWithDataPath);
                }
                catch
                {
                    // If the folder cannot be created, the application directory is returned
                    // instead of throwing.
                    return BaseDirectory;
                }
            }

            return partitionWithDataPath;
        }
    }
}
