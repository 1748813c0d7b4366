using System;
using System.IO;
using System.Linq;
using NLog;

namespace Norbezo.Utils
{
    /// <summary>
    /// Keeps the downloaded data in a cache folder. A new cache replaces the current one when it
    /// must be emptied, so that files still in use never have to be deleted in place.
    /// </summary>
    public static class CacheManager
    {
        private const string Prefix = "Cache_";

        private static string _directory;

        /// <summary>
        /// The folder of the current cache; it exists
        /// </summary>
        public static string CurrentCache { get; private set; }

        /// <summary>
        /// Takes the newest cache in the directory, or starts one
        /// </summary>
        /// <param name="directory">The directory that holds the caches</param>
        public static void Initialize(string directory)
        {
            _directory = directory;
            Directory.CreateDirectory(directory);
            CurrentCache = Directory.GetDirectories(directory, Prefix + "*").OrderBy(d => d, StringComparer.Ordinal).LastOrDefault();
            if (CurrentCache == null)
                SetNewCache();
        }

        /// <summary>
        /// Starts a new empty cache and deletes the older ones that are not in use
        /// </summary>
        public static void SetNewCache()
        {
            CurrentCache = Directory.CreateDirectory(Path.Combine(_directory, Prefix + DateTime.UtcNow.Ticks.ToString("D19"))).FullName;
            foreach (var old in Directory.GetDirectories(_directory, Prefix + "*").Where(d => Path.GetFullPath(d) != CurrentCache))
            {
                try
                {
                    Directory.Delete(old, true);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    LogManager.GetCurrentClassLogger().Warn("Old cache kept: " + ex.Message);
                }
            }
        }
    }
}
