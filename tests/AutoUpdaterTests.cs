using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Norbezo.Utils;
using Squirrel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Manager.Tests
{
    /// <summary>
    /// Install, update and uninstall of the tools, against a server folder reached by file://
    /// </summary>
    public class AutoUpdaterTests : IDisposable
    {
        private readonly string _work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "manager-tests", Guid.NewGuid().ToString("N"))).FullName;
        private readonly string _tool = "Tool" + Guid.NewGuid().ToString("N");

        private string Server => Path.Combine(_work, "server");

        private string UpdateUrl => new Uri(Server).AbsoluteUri + "/";

        private string Root => Path.Combine(_work, "root");

        public void Dispose()
        {
            // Passing false keeps cleanup quiet when a test never wrote the key.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + _tool, false);
            Directory.Delete(_work, true);
        }

        private void Publish(string packageId, string version)
        {
            var program = _tool + ".exe";
            // Each version gets its own source folder, so a second Publish zips only the new
            // program.
            var files = Directory.CreateDirectory(Path.Combine(_work, "files", version)).FullName;
            File.WriteAllText(Path.Combine(files, program), version);
            var folder = Directory.CreateDirectory(Path.Combine(Server, packageId)).FullName;
            // The trailing CRLF checks that the updater trims the version it downloads.
            File.WriteAllText(Path.Combine(folder, "version.txt"), version + "\r\n");
            new FastZip().CreateZip(Path.Combine(folder, "package.zip"), files, false, null);
        }

        private List<int> Install(string packageId)
        {
            var progress = new List<int>();
            using (var done = new ManualResetEventSlim())
            {
                // A failed background install is only logged and never calls done.Set, so a
                // timed-out wait is how a failure shows here.
                AutoUpdaterUtils.AutoUpdateDeclinationApp(packageId, _tool, Root, UpdateUrl, progress.Add, done.Set, ShortcutLocation.StartMenu);
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            }
            return progress;
        }

        private RegistryKey UninstallKey()
        {
            return Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + _tool);
        }

        [Fact]
        public void InstallLeavesWhatTheManagerReadsBack()
        {
            Publish(_tool, "1.2.0");

            var progress = Install(_tool);

            var installLocation = Path.Combine(Root, _tool);
            Assert.Equal(100, progress[progress.Count - 1]);
            Assert.Equal("1.2.0", File.ReadAllText(Path.Combine(installLocation, _tool + ".exe")));
            Assert.Equal("1.2.0", File.ReadAllText(Path.Combine(installLocation, "packages", "version.txt")));
            var shortcut = File.ReadAllBytes(Path.Combine(installLocation, _tool + ".lnk"));
            // The shortcut stores the target path in the default ANSI code page, so decoding its
            // bytes the same way finds the path.
            Assert.Contains(Path.Combine(installLocation, _tool + ".exe"), Encoding.Default.GetString(shortcut));
            using (var key = UninstallKey())
            {
                Assert.Equal(installLocation, key.GetValue("InstallLocation"));
                Assert.Equal("1.2.0", key.GetValue("DisplayVersion"));
            }
        }

        [Fact]
        public void InstallOfAVariantMakesItsFolderBesideThePackages()
        {
            Publish(_tool + "/Pro", "2.0.0");

            // For "Tool/Pro" the files still go to Root/Tool, and only an empty Root/Tool/Pro
            // folder is added.
            Install(_tool + "/Pro");

            Assert.True(Directory.Exists(Path.Combine(Root, _tool, "Pro")));
            Assert.True(Directory.Exists(Path.Combine(Root, _tool, "packages")));
            Assert.True(File.Exists(Path.Combine(Root, _tool, _tool + ".exe")));
        }

        [Fact]
        public async Task AnUpdateIsANewerVersionOnTheServer()
        {
            Publish(_tool, "1.9.0");
            Install(_tool);
            Assert.False(await AutoUpdaterUtils.CheckUpdate(_tool, Root, UpdateUrl));

            // Versions compare by number, not as text
            Publish(_tool, "1.10.0");
            // As version numbers, 1.10.0 is newer than 1.9.0, though it sorts first as text.
            Assert.True(await AutoUpdaterUtils.CheckUpdate(_tool, Root, UpdateUrl));
        }

        [Fact]
        public void SelfUpdateReplacesTheFilesOfTheRunningProgram()
        {
            Publish(_tool, "1.0.0");
            Install(_tool);
            string installLocation;
            Assert.True(AutoUpdaterUtils.IsInstalledWithSquirrel(_tool, out installLocation));
            Publish(_tool, "1.1.0");

            using (var done = new ManualResetEventSlim())
            {
                // AutoUpdate is async void and returns at its first await, so waiting on
                // onCompleted is the only way to know it finished.
                AutoUpdaterUtils.AutoUpdate(_tool, Root, UpdateUrl, null, done.Set, ShortcutLocation.StartMenu);
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            }

            Assert.Equal("1.1.0", File.ReadAllText(Path.Combine(installLocation, _tool + ".exe")));
            // Before reinstalling, AutoUpdate renamed every file of the folder to name.old, so the
            // 1.0.0 program survives beside the newly extracted one.
            Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(installLocation, _tool + ".exe.old")));
            using (var key = UninstallKey())
            {
                Assert.Equal("1.1.0", key.GetValue("DisplayVersion"));
            }
        }

        [Fact]
        public void UninstallRemovesTheFolderAndTheKey()
        {
            Publish(_tool, "1.0.0");
            Install(_tool);

            AutoUpdaterUtils.UninstallPackage(_tool, Root, UpdateUrl);

            Assert.False(Directory.Exists(Path.Combine(Root, _tool)));
            string installLocation;
            // The key is gone, so no InstallLocation is found.
            Assert.False(AutoUpdaterUtils.IsInstalledWithSquirrel(_tool, out installLocation));
        }
    }
}
