/*
 * Uploads each file in the local statistics folder to the FTP server's xml directory,
 * synchronously and in order, then deletes the batch half a second later on a background task. It
 * runs hourly after StartService or at once through SendPreviousStatistics. Initialize must come
 * first.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Norbezo.Utils;
using Manager.Core.ViewModels;
using NLog;

namespace Manager.Core.Helpers
{
    public static class StatisticsManager
    {
        private static string _ftpUsername;
        private static string _ftpPassword;

        private static System.Timers.Timer _timer;
        private static WebClient _client;

        public static void Initialize()
        {
            _ftpUsername = "stats";
            _ftpPassword = "<FTP_STATS_PASSWORD>";

            _client = new WebClient
            {
                Credentials = new NetworkCredential(_ftpUsername, _ftpPassword),
            };
            _timer = new System.Timers.Timer { Interval = 1 * 60 * 60 * 1000 }; // 1 heure
        }

        /// <summary>
        /// Send previous statistics
        /// </summary>
        public static void SendPreviousStatistics()
        {
            OnTimer(_timer, null);
        }

        public static void StartService()
        {
            _timer.Elapsed += OnTimer;
            _timer.Start();
        }

        public static void StopService()
        {
            _timer.Stop();
            _timer.Elapsed -= OnTimer;
        }

        private static void OnTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            ManagerViewModel.Connected = Common.CheckInternetConnection(10);
            if (!ManagerViewModel.Connected)
            {
                LogManager.GetCurrentClassLogger().Warn("Disconnected");
                return;
            }

            var localPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Bellabex\\Statistics\\";
            string[] files = null;

            if (Directory.Exists(localPath))
            {
                files = Directory.GetFiles(localPath);
            }

            if (files == null || files.Length == 0)
            {
                return;
            }

            try
            {
                foreach (var file in files)
                {
                    // Example: stats.xml at Unix time 1000 becomes stats_1000.xml; unlike log
                    // uploads, the name carries no machine identifier.
                    var name = Path.GetFileNameWithoutExtension(file) + "_" + Common.UnixTimeNow() + ".xml";
                    // UploadFile blocks until each transfer ends. An exception on any file jumps
                    // to the catch before deletion is scheduled, so none of this run's files are
                    // deleted and all are sent again next time.
                    _client.UploadFile("ftp://" + ConfigurationManager.AppSettings["StatisticsServer"] + "/xml/" + name, file);
                }

                // Deletion runs in a continuation after 500 ms, so OnTimer returns without
                // waiting. A file that throws UnauthorizedAccessException is kept and uploaded
                // again on a later run.
                Task.Delay(500).ContinueWith(a =>
                {
                    foreach (var file in files)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (UnauthorizedAccessException)
                        {
                        }
                    }
                });

                LogManager.GetCurrentClassLogger().Info("Statistics sent");
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Warn("Error while sending : " + ex);
            }
        }

        /// <summary>
        /// Unlike LogsManager, there is no queue or completion handler to clear or detach.
        /// </summary>
        public static void Dispose()
        {
            _timer.Stop();
            _timer.Elapsed -= OnTimer;
            _timer = null;
            _client.Credentials = null;
            _client.Dispose();
        }
    }
}
