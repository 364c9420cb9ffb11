/*
 * File-system helpers: recursive deletion of directories and files, which either throws or returns
 * false; temporary directories and files that are removed after a callback; conversion between
 * ordinary paths and \\?\ long Windows paths; recursive copying; and deletion scheduled for reboot
 * through MoveFileEx. The Try variants and the temp helpers catch deletion failures and return
 * false instead of throwing.
 */
using System.Runtime.InteropServices;

namespace Briraria.Delo.Utils
{
    public static class FileHelper
    {
        // Import the function MoveFileEx.
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool MoveFileEx(
            string lpExistingFileName,          // name of the existing file.
            string lpNewFileName,               // new name for the file.
            MoveFileFlags dwFlags               // flag for copy behavior.
        );

        public static void DeleteDirectory(String name)
        {
            DeleteDirectory(name, false);
        }

        public static bool TryDeleteDirectory(String name)
        {
            return DeleteDirectory(name, true);
        }

        private static bool DeleteDirectory(String name, bool ignore)
        {
            // A missing directory counts as already deleted.
            if (!Directory.Exists(name))
            {
                return true;
            }

            // Contents are removed first so that DeleteFile can reset attributes on read-only
            // files before the final recursive delete. The return value comes only from that final
            // Directory.Delete.
            foreach (var dir in Directory.GetDirectories(name))
            {
                DeleteDirectory(dir, ignore);
            }

            foreach (var file in Directory.GetFiles(name))
            {
                DeleteFile(file, ignore);
            }

            try
            {
                Directory.Delete(name, true);
                return true;
            }
            catch (Exception)
            {
                if (!ignore)
                {
                    throw;
                }
                else
                {
                    return false;
                }
            }
        }

        public static void UsingTempDir(Action<String> action)
        {
            UsingTempDir<bool>(tmpDir => { action(tmpDir); return true; });
        }

        public static T UsingTempDir<T>(Func<String, T> action)
        {
            // Creates a fresh GUID-named folder under the temp path before the callback and
            // removes it afterwards, even if the callback throws; a failed removal is ignored.
            var tmpDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                Directory.CreateDirectory(tmpDir);
                return action(tmpDir);
            }
            finally
            {
                FileHelper.TryDeleteDirectory(tmpDir);
            }
        }

        public static void UsingTempFile(Action<String> action)
        {
            UsingTempFile<bool>(tmpFile => { action(tmpFile); return true; });
        }

        public static T UsingTempFile<T>(Func<String, T> action)
        {
            // Only a unique path is produced and the file is not created, so the callback must
            // create it. It is deleted afterwards if it exists.
            var tmpFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".tmp");

            try
            {
                return action(tmpFile);
            }
            finally
            {
                FileHelper.TryDeleteFile(tmpFile);
            }
        }

        public static void DeleteFile(string name)
        {
            DeleteFile(name, false);
        }

        public static bool TryDeleteFile(string name)
        {
            return DeleteFile(name, true);
        }

        private static bool DeleteFile(string name, bool ignore)
        {
            FileInfo fi = new FileInfo(name);

            if (!fi.Exists)
            {
                return true;
            }

            try
            {
                // Clears read-only and other attributes that would block deletion.
                fi.Attributes = FileAttributes.Normal;
                fi.Delete();
                return true;
            }
            catch (Exception)
            {
                if (!ignore)
                {
                    throw;
                }
                else
                {
                    return false;
                }
            }
        }

        public static string GetWin32LongPath(string path)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return path;
            }

            // Paths that already have the prefix are returned unchanged.
            if (path.StartsWith(@"\\?\"))
            {
                return path;
            }


            if (path.StartsWith(@"\\"))
            {
                // A UNC path such as \\server\share\f becomes \\?\UNC\server\share\f.
                path = @"\\?\UNC\" + path.Substring(2);
            }
            else if (path.Contains(":"))
            {
                // A path containing a colon is treated as drive-absolute, so C:\a becomes
                // \\?\C:\a.
                path = @"\\?\" + path;
            }
            else
            {
                // Relative paths are joined to the current directory, or to its root when they
                // start with a backslash. \.\ segments are collapsed because the \\?\ form skips
                // Windows path normalization.
                path = Combine(path.StartsWith(@"\") ? Path.GetPathRoot(Environment.CurrentDirectory) : Environment.CurrentDirectory, path);
                while (path.Contains(@"\.\"))
                {
                    path = path.Replace(@"\.\", "\\");
                }
                path = @"\\?\" + path;
            }

            // Trailing dots are removed, so C:\a\b. gives \\?\C:\a\b.
            return path.TrimEnd('.');
        }

        public static string GetWin32StdPath(string path)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return path;
            }

            if (path.StartsWith(@"\\?\UNC\"))
            {
                // Reverses the long-path prefixes: \\?\UNC\srv\x gives \\srv\x, and \\?\C:\x gives
                // C:\x.
                path = @"\\" + path.Substring(8);
            }
            else if (path.StartsWith(@"\\?\"))
            {
                path = path.Substring(4);
            }

            return path;
        }

        static string Combine(string path1, string path2)
        {
            // Joins the two parts with exactly one backslash and drops trailing dots from the
            // second part.
            return path1.TrimEnd('\\') + "\\" + path2.TrimStart('\\').TrimEnd('.');
        }

        public static void CopyDirectory(string source, string dest)
        {
            Directory.CreateDirectory(dest);

            foreach (var file in Directory.GetFiles(source))
            {
                var name = Path.Combine(dest, new FileInfo(file).Name);
                // File.Copy runs without overwrite, so a destination already holding a file of the
                // same name throws.
                File.Copy(file, name);
            }

            foreach (var dir in Directory.GetDirectories(source))
            {
                var name = Path.Combine(dest, new DirectoryInfo(dir).Name);
                FileHelper.CopyDirectory(dir, name);
            }
        }

        public static void RemoveOnReboot(string fileToDelete)
        {
            // A null destination with the delay-until-reboot flag asks Windows to delete the file
            // at the next restart.
            MoveFileEx(fileToDelete, null, MoveFileFlags.DelayUntilReboot);
        }
    }
}
