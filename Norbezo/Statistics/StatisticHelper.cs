using System;
using System.IO;
using System.Xml.Linq;
using NLog;

namespace Norbezo.Statistics
{
    /// <summary>
    /// Writes each statistic as an XML file, by default into the folder that the statistics
    /// are uploaded from: CommonApplicationData\Bellabex\Statistics
    /// </summary>
    public static class StatisticHelper
    {
        private static string _appId;
        private static string _machineId;
        private static string _folder;

        /// <summary>
        /// Sets who writes the statistics
        /// </summary>
        /// <param name="appId">The application, e.g. "Manager@&lt;mac&gt;"</param>
        /// <param name="machineId">The machine, e.g. "&lt;machine&gt;:&lt;mac&gt;"</param>
        /// <param name="folder">Where the files go; null for the default folder</param>
        public static void Initialize(string appId, string machineId, string folder)
        {
            _appId = appId;
            _machineId = machineId;
            _folder = folder;
        }

        /// <summary>
        /// Writes one statistic; a failure is logged, never thrown
        /// </summary>
        public static void WriteStatistic(string name, string value)
        {
            try
            {
                var folder = _folder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Bellabex", "Statistics");
                Directory.CreateDirectory(folder);
                new XElement("Statistic",
                    new XAttribute("App", _appId ?? ""),
                    new XAttribute("Machine", _machineId ?? ""),
                    new XAttribute("Name", name),
                    new XAttribute("Value", value ?? ""),
                    new XAttribute("Date", DateTime.UtcNow.ToString("o")))
                    .Save(Path.Combine(folder, name + "_" + Guid.NewGuid().ToString("N") + ".xml"));
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Warn(ex, "Statistic not written");
            }
        }
    }
}
