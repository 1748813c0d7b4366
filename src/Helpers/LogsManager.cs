/*
 * Uploads each file in the local logs folder to an FTP server one at a time, then moves each sent
 * file into a LogsSent subfolder. OnTimer runs hourly after StartService, or at once through
 * SendPreviousLogs. It checks connectivity, queues one upload action per file and starts the
 * first. The completion handler then relocates the sent file and starts the next, so the queue and
 * the single WebClient are shared and one transfer runs at a time. Initialize must run before any
 * other member.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Timers;
using Norbezo.Utils;
using Manager.Core.ViewModels;
using NLog;

namespace Manager.Core.Helpers
{
    public static class LogsManager
    {
        private static string _ftpUsername;
        private static string _ftpPassword;

        private static Timer _timer;
        private static WebClient _client;
        /// <summary>
        /// Pending upload actions. OnTimer invokes the first one and the completion handler invokes
        /// each later one, because a WebClient runs only one asynchronous operation at a time.
        /// </summary>
        private static Queue<Action> _uploads = new Queue<Action>();

        public static void Initialize()
        {
            _ftpUsername = "logs";
            _ftpPassword = "<FTP_LOGS_PASSWORD>";

            _client = new WebClient {Credentials = new NetworkCredential(_ftpUsername, _ftpPassword),};
            _client.UploadFileCompleted += ClientOnUploadFileCompleted;
            _timer = new Timer {Interval = 1*60*60*1000}; // 1 heure
        }

        private static void ClientOnUploadFileCompleted(object sender, UploadFileCompletedEventArgs uploadFileCompletedEventArgs)
        {
            ManagerViewModel.Connected = Common.CheckInternetConnection(10);
            if (!ManagerViewModel.Connected)
            {
                // The log just sent is still moved; the rest are queued again at the next tick.
                LogManager.GetCurrentClassLogger().Warn("Disconnected");
                _uploads.Clear();
            }

            // Only a successful upload relocates the file; a failed one stays in Logs and is sent
            // again at the next tick under a new remote name.
            if (uploadFileCompletedEventArgs.Error == null)
            {
                var localPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Bellabex\\Logs";
                var localLogsSentPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Bellabex\\Logs\\LogsSent";
                // UserState is the local file name that OnTimer passes as the last argument of
                // UploadFileAsync; it is joined to both folders below.
                var filename = (string)uploadFileCompletedEventArgs.UserState;

                // A failure here is only logged; the following move or append then fails and is
                // logged too, leaving the file in Logs.
                try
                {
                    if (!Directory.Exists(localLogsSentPath))
                    {
                        Directory.CreateDirectory(localLogsSentPath);
                    }
                }
                catch (Exception e)
                {
                    LogManager.GetCurrentClassLogger().Error("Unable to create LogsSent directory : " + e);
                }

                // An earlier sent file with the same name is extended rather than replaced, since
                // File.Move throws when the destination already exists.
                if (File.Exists(localLogsSentPath + "\\" + filename))
                {
                    //We check if a log in LogsSent path with the same name exist. If so, we append it to this one.
                    try
                    {
                        // FileShare.ReadWrite lets the read succeed while another writer still has
                        // the log open.
                        using (var fs = new FileStream(localPath + "\\" + filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            string content;
                            using (var sr = new StreamReader(fs, System.Text.Encoding.UTF8))
                            {
                                content = sr.ReadToEnd();
                            }
                            using (var fsw = File.Open(localLogsSentPath + "\\" + filename, FileMode.Append))
                            {
                                using (var sw = new StreamWriter(fsw, System.Text.Encoding.UTF8))
                                {
                                    sw.WriteLine(content);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogManager.GetCurrentClassLogger().Error("Unable to append new log to previous log file : " + e);
                    }

                    try
                    {
                        File.Delete(localPath + "\\" + filename);
                    }
                    catch (IOException e)
                    {
                        LogManager.GetCurrentClassLogger().Error("Unable to delete log logFile : " + e);
                    }
                }
                else
                {
                    try
                    {
                        File.Move(localPath + "\\" + filename, localLogsSentPath + "\\" + filename);
                    }
                    catch (Exception e)
                    {
                        LogManager.GetCurrentClassLogger().Error("Unable to move logs to logsSent directory : " + e);
                    }
                }
            }
            else
            {
                LogManager.GetCurrentClassLogger().Warn("error while uploading logs to server : " + uploadFileCompletedEventArgs.Error);
            }

            // Starting the next upload from this handler keeps one transfer in flight; once the
            // queue is empty the batch ends and OnTimer may build a new one.
            if (_uploads.Count > 0)
            {
                _uploads.Dequeue().Invoke();
            }
        }

        /// <summary>
        /// Send previous installation logs
        /// </summary>
        public static void SendPreviousLogs()
        {
            // Runs a batch immediately, without StartService or waiting for the interval; the
            // event arguments are not used.
            OnTimer(_timer, null);
        }

        public static void StartService()
        {
            // Subscribing here rather than in Initialize lets StopService detach and StartService
            // reattach without doubling the handler, as long as the two calls alternate.
            _timer.Elapsed += OnTimer;
            _timer.Start();
        }

        public static void StopService()
        {
            _timer.Stop();
            _timer.Elapsed -= OnTimer;
        }

        private static async void OnTimer(object sender, ElapsedEventArgs e)
        {
            // A batch still being sent is not queued a second time.
            if (_client.IsBusy || _uploads.Count > 0)
                return;

            ManagerViewModel.Connected = Common.CheckInternetConnection(10);
            if (!ManagerViewModel.Connected)
            {
                LogManager.GetCurrentClassLogger().Warn("Disconnected");
                return;
            }

            try
            {
                var localPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Bellabex\\Logs\\";
                string[] files = null;


                // A missing Logs folder leaves files null, which is handled like an empty folder.
                if (Directory.Exists(localPath))
                {
                    // GetFiles does not recurse, so files already moved to LogsSent are not sent
                    // again.
                    files = Directory.GetFiles(localPath);
                }

                if (files == null || files.Length == 0)
                {
                    LogManager.GetCurrentClassLogger().Info("No logs to Send");
                    return;
                }

                foreach (var file in files)
                {
                    // Example: app.txt at Unix time 1000 becomes "<mac>_app_1000.log", which keeps
                    // names from different machines and different ticks apart.
                    var remoteName = SystemHelper.GetMacAddress() + "_" + Path.GetFileNameWithoutExtension(file) + "_" + Common.UnixTimeNow() + ".log";
                    var localFilename = Path.GetFileName(file);

                    // Each lambda captures its own remoteName, file and localFilename. The
                    // StatisticsServer setting is read when the action runs, not when it is
                    // queued.
                    _uploads.Enqueue(() => { _client.UploadFileAsync(new Uri("ftp://" + ConfigurationManager.AppSettings["StatisticsServer"] + "/files/" + remoteName), "STOR", file, localFilename); });
                }

                if (_uploads.Count > 0)
                {
                    _uploads.Dequeue().Invoke();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Warn("Error while sending : " + ex);
            }
        }

        /// <summary>
        /// After this call _timer is null and _client is disposed, so Initialize must run again
        /// before any other member is used.
        /// </summary>
        public static void Dispose()
        {
            _timer.Stop();
            _timer.Elapsed -= OnTimer;
            _timer = null;
            _client.Credentials = null;
            _uploads.Clear();
            _client.UploadFileCompleted -= ClientOnUploadFileCompleted;
            _client.Dispose();
        }
    }
}
