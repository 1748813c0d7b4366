using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using NLog;
using Norbezo.Archive;
using Squirrel;

namespace Norbezo.Utils
{
    /// <summary>
    /// Installs, updates and uninstalls the tools. On the server, the folder of a package
    /// (UpdateUrl + packageId + "/") holds "version.txt", the version, and "package.zip", the
    /// files. A tool is installed into root\app: its files, "packages\version.txt" (the installed
    /// version), a shortcut to its program app.exe and the key of Uninstall in HKCU.
    /// </summary>
    public static class AutoUpdaterUtils
    {
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string VersionFile = "version.txt";
        private const string PackageFile = "package.zip";

        /// <summary>
        /// Installs or updates a tool, or one of its variants, in the background
        /// </summary>
        /// <param name="packageId">The package: "app", or "app/variant" for a variant, whose folder root\app\variant is created</param>
        /// <param name="mainAppName">The tool, installed into root\app</param>
        /// <param name="rootDirectory">The folder of the tools</param>
        /// <param name="updateUrl">The address of the packages, ending with "/"</param>
        /// <param name="onProgress">Called with the download's progress, 0 to 100</param>
        /// <param name="onCompleted">Called once the tool is installed</param>
        /// <param name="shortcutLocations">Where shortcuts are made, beside the one in the tool's folder</param>
        public static void AutoUpdateDeclinationApp(string packageId, string mainAppName, string rootDirectory, string updateUrl, Action<int> onProgress, Action onCompleted, ShortcutLocation shortcutLocations)
        {
            var installLocation = Path.Combine(rootDirectory, mainAppName);
            var packages = Path.Combine(installLocation, "packages");
            // The folders are made before returning, so that a missing right is thrown to the caller
            Directory.CreateDirectory(packages);
            Directory.CreateDirectory(Path.Combine(rootDirectory, packageId));
            var packageUrl = updateUrl + packageId + "/";

            Task.Run(async () =>
            {
                using (var client = new WebClient())
                {
                    var version = (await client.DownloadStringTaskAsync(packageUrl + VersionFile)).Trim();
                    var zip = Path.Combine(packages, PackageFile);
                    client.DownloadProgressChanged += (sender, args) => onProgress?.Invoke(args.ProgressPercentage);
                    await client.DownloadFileTaskAsync(new Uri(packageUrl + PackageFile), zip);
                    GzipManager.ExtractZipFile(zip, installLocation, null);
                    File.Delete(zip);
                    File.WriteAllText(Path.Combine(packages, VersionFile), version);
                    onProgress?.Invoke(100);

                    using (var key = Registry.CurrentUser.CreateSubKey(UninstallKey + mainAppName))
                    {
                        key.SetValue("InstallLocation", installLocation);
                        key.SetValue("DisplayVersion", version);
                    }

                    var program = Path.Combine(installLocation, mainAppName + ".exe");
                    if (File.Exists(program))
                    {
                        foreach (var folder in ShortcutFolders(shortcutLocations).Concat(new[] { installLocation }))
                            WriteShortcut(Path.Combine(folder, mainAppName + ".lnk"), program);
                    }
                }
                onCompleted?.Invoke();
            }).ContinueWith(task => LogManager.GetCurrentClassLogger().Error(task.Exception, "Install of " + packageId + " failed"), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Indicates if the server has a newer version than the one installed
        /// </summary>
        /// <param name="packageId">The package: "app" or "app/variant"</param>
        /// <param name="rootDirectory">The folder of the tools</param>
        /// <param name="updateUrl">The address of the packages, ending with "/"</param>
        public static async Task<bool> CheckUpdate(string packageId, string rootDirectory, string updateUrl)
        {
            var installed = File.ReadAllText(Path.Combine(rootDirectory, packageId, "packages", VersionFile)).Trim();
            using (var client = new WebClient())
            {
                var available = (await client.DownloadStringTaskAsync(updateUrl + packageId + "/" + VersionFile)).Trim();
                return new Version(available) > new Version(installed);
            }
        }

        /// <summary>
        /// Removes a tool: its folder, its shortcuts and its key of Uninstall. A tool whose folder
        /// cannot be deleted, because it runs for instance, stays installed.
        /// </summary>
        public static void UninstallPackage(string packageId, string rootDirectory, string updateUrl)
        {
            var installLocation = Path.Combine(rootDirectory, packageId);
            try
            {
                if (Directory.Exists(installLocation))
                    Directory.Delete(installLocation, true);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LogManager.GetCurrentClassLogger().Error(ex, "Uninstall of " + packageId + " failed");
                return;
            }

            foreach (var folder in ShortcutFolders(ShortcutLocation.StartMenu | ShortcutLocation.Desktop))
                File.Delete(Path.Combine(folder, packageId + ".lnk"));
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKey + packageId, false);
        }

        /// <summary>
        /// Indicates if this package was installed by the updater, and where
        /// </summary>
        public static bool IsInstalledWithSquirrel(string packageId, out string installLocation)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(UninstallKey + packageId))
            {
                installLocation = key?.GetValue("InstallLocation") as string;
                return installLocation != null;
            }
        }

        /// <summary>
        /// Updates a program that may be running, e.g. the Manager itself, when the server has a
        /// newer version
        /// </summary>
        public static async void AutoUpdate(string packageId, string rootDirectory, string updateUrl, Action<int> onProgress, Action onCompleted, ShortcutLocation shortcutLocations)
        {
            try
            {
                if (!await CheckUpdate(packageId, rootDirectory, updateUrl))
                    return;

                // A running program's files can be renamed, not overwritten: they step aside
                foreach (var file in Directory.GetFiles(Path.Combine(rootDirectory, packageId)).Where(f => !f.EndsWith(".old")))
                {
                    File.Delete(file + ".old");
                    File.Move(file, file + ".old");
                }
                AutoUpdateDeclinationApp(packageId, packageId, rootDirectory, updateUrl, onProgress, onCompleted, shortcutLocations);
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, "Update of " + packageId + " failed");
            }
        }

        /// <summary>
        /// The existing folders of the asked shortcut locations
        /// </summary>
        private static string[] ShortcutFolders(ShortcutLocation locations)
        {
            return new[]
                {
                    locations.HasFlag(ShortcutLocation.StartMenu) ? Environment.GetFolderPath(Environment.SpecialFolder.Programs) : null,
                    locations.HasFlag(ShortcutLocation.Desktop) ? Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) : null,
                }
                .Where(Directory.Exists).ToArray();
        }

        /// <summary>
        /// Writes a Windows shortcut (.lnk, MS-SHLLINK) to a local program, started in its folder
        /// </summary>
        private static void WriteShortcut(string shortcutPath, string target)
        {
            var path = Encoding.Default.GetBytes(target + "\0");
            var workingDirectory = Path.GetDirectoryName(target);
            const int linkInfoHeaderSize = 28, volumeIdSize = 17;
            using (var writer = new BinaryWriter(File.Create(shortcutPath)))
            {
                // ShellLinkHeader: HasLinkInfo, HasWorkingDir, IsUnicode; shown normally
                writer.Write(0x4C);
                writer.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                writer.Write(0x02 | 0x10 | 0x80);
                writer.Write(new byte[36]);
                writer.Write(1);
                writer.Write(new byte[12]);
                // LinkInfo: a VolumeID of a fixed drive, then the local base path
                writer.Write(linkInfoHeaderSize + volumeIdSize + path.Length + 1);
                writer.Write(linkInfoHeaderSize);
                writer.Write(1);
                writer.Write(linkInfoHeaderSize);
                writer.Write(linkInfoHeaderSize + volumeIdSize);
                writer.Write(0);
                writer.Write(linkInfoHeaderSize + volumeIdSize + path.Length);
                writer.Write(volumeIdSize);
                writer.Write(3);
                writer.Write(0);
                writer.Write(16);
                writer.Write((byte)0);
                writer.Write(path);
                writer.Write((byte)0);
                // StringData: the working directory; then the terminal block
                writer.Write((short)workingDirectory.Length);
                writer.Write(Encoding.Unicode.GetBytes(workingDirectory));
                writer.Write(0);
            }
        }
    }
}
