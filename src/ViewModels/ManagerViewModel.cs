namespace Manager.Core.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Xml;
    using System.Xml.Linq;
    using Norbezo.Localization;
    using Norbezo.Models;
    using Norbezo.Statistics;
    using Norbezo.Utils;
    using Norbezo.ViewModels;
    using Manager.Core.Helpers;
    using Manager.Core.Models;
    using Manager.Core.Resources;
    using Prism.Commands;

    /// <summary>
    /// Main view model
    /// </summary>
    public class ManagerViewModel : BaseViewModel
    {
        /// <summary>
        /// Instance of this view model
        /// </summary>
        private static readonly ManagerViewModel _instance = new ManagerViewModel();

        /// <summary>
        /// Collection of <see cref="SoftwareViewModel" />
        /// </summary>
        private ObservableCollection<SoftwareViewModel> _softwares;

        /// <summary>
        /// Indicates if the view is already initialized
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// Exit command
        /// Use to exit the application
        /// </summary>
        private ICommand _exitCommand;

        /// <summary>
        /// Indicates if the window is visible
        /// </summary>
        private bool _managerVisible;

        /// <summary>
        /// The refreshment timer
        /// </summary>
        private DispatcherTimer _refreshTimer;

        /// <summary>
        /// Minimize command
        /// Use to minimize the window
        /// </summary>
        private ICommand _minimizeCommand;

        /// <summary>
        /// Use to install all apps
        /// </summary>
        private ICommand _installAll;

        /// <summary>
        /// The current language
        /// </summary>
        private ELanguage _currentLanguage;

        /// <summary>
        /// Use to change the language
        /// </summary>
        private ICommand _changeLanguageCommand;

        /// <summary>
        /// Basic url for the update source
        /// </summary>
        public static string UpdateUrl = ConfigurationManager.AppSettings["UpdateURL"];

        /// <summary>
        /// Refresh command
        /// Use to refresh the list of apps
        /// </summary>
        private ICommand _refreshCommand;

        /// <summary>
        /// Use to reinit all the tool's windows
        /// </summary>
        private ICommand _closeToolsCommand;

        /// <summary>
        /// Indicates if the list is currently loaded
        /// </summary>
        private bool _isLoading = false;

        /// <summary>
        /// Indicates if the app is currently refreshing
        /// </summary>
        private bool _isRefreshing = false;

        /// <summary>
        /// Id of this package
        /// </summary>
        public const string PackageId = "Manager";

        /// <summary>
        /// The default directory where the softwares are installed
        /// </summary>
        public static string DefaultDirectory = new FileInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)) + "\\Bellabex\\";

        /// <summary>
        /// The directory where the tools data are stored
        /// </summary>
        public static string DataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Bellabex\\Manager\\";

        /// <summary>
        /// Indicates if the computer is connected to the internet.
        /// </summary>
        public static bool Connected = false;

        /// <summary>
        /// Gets the instance of this view model
        /// </summary>
        public static ManagerViewModel Instance => _instance;

        /// <summary>
        /// Private constructor
        /// </summary>
        private ManagerViewModel()
        {
            // Statistics are set up and earlier unsent statistics are flushed on the constructing
            // thread, before the background task below starts using StatisticHelper.
            StatisticsManager.Initialize();
            StatisticsManager.SendPreviousStatistics();

            LogsManager.Initialize();

            // Sending older logs and looking up the MAC address run off the constructing thread,
            // so building the singleton does not wait on them.
            Task.Run(() =>
            {
                LogsManager.SendPreviousLogs();

                Thread.Sleep(500);
                // Starts services
                var mac = SystemHelper.GetMacAddress();
                // The statistics identity joins the MAC address with the app name and the machine
                // name, e.g. "Manager@<mac>" and "<machine>:<mac>". The ManagerStarted entry below
                // is written only after this setup.
                StatisticHelper.Initialize("Manager@" + mac, Environment.MachineName + ":" + mac, null);
                StatisticHelper.WriteStatistic(StatisticsName.ManagerStarted, "ManagerViewModel");
            });
        }

        /// <summary>
        /// Indicates if the list is currently loaded
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the collection of <see cref="SoftwareViewModel" />
        /// </summary>
        public ObservableCollection<SoftwareViewModel> Softwares
        {
            get { return _softwares; }
            set
            {
                _softwares = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the current language
        /// </summary>
        public ELanguage CurrentLanguage
        {
            get { return _currentLanguage; }
            set
            {
                _currentLanguage = value;
                // Both the string resources and the resource manager get the enum name in lower
                // case as a culture name. An enum member such as FR therefore becomes "fr", so
                // member names must be valid culture names or CultureInfo throws.
                LocalizableStrings.Culture = new CultureInfo(value.ToString().ToLower());
                ResourceManagerService.ChangeLocale(value.ToString().ToLower());
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicates if the window is visible
        /// </summary>
        public bool ManagerVisible
        {
            get { return _managerVisible; }
            set
            {
                _managerVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Exit command
        ///     Use to exit the application
        /// </summary>
        public ICommand ExitCommand
        {
            get { return _exitCommand; }
            set { _exitCommand = value; OnPropertyChanged();}
        }

        /// <summary>
        ///     Minimize command
        ///     Use to minimize the window
        /// </summary>
        public ICommand MinimizeCommand
        {
            get { return _minimizeCommand; }
            set { _minimizeCommand = value; OnPropertyChanged();}
        }

        /// <summary>
        ///     Use to install all apps
        /// </summary>
        public ICommand InstallAll
        {
            get { return _installAll; }
            set { _installAll = value; OnPropertyChanged();}
        }

        /// <summary>
        ///     Use to change the language
        /// </summary>
        public ICommand ChangeLanguageCommand
        {
            get { return _changeLanguageCommand; }
            set { _changeLanguageCommand = value; OnPropertyChanged();}
        }

        /// <summary>
        ///     Refresh command
        ///     Use to refresh the list of apps
        /// </summary>
        public ICommand RefreshCommand
        {
            get { return _refreshCommand; }
            set { _refreshCommand = value; OnPropertyChanged();}
        }

        /// <summary>
        ///     Use to reinit all the tool's windows
        /// </summary>
        public ICommand CloseToolsCommand
        {
            get { return _closeToolsCommand; }
            set { _closeToolsCommand = value; OnPropertyChanged();}
        }

        /// <summary>
        /// Initialize the app
        /// </summary>
        public void Initialize()
        {
            // This runs only once until Clear resets the flag. The flag itself is set only when
            // the first load finishes, so a second call made during that load is not blocked.
            if (_isInitialized)
                return;

            IsLoading = true;
            // A DispatcherTimer ticks on the thread that created it, so Refresh starts from the UI
            // thread every 30 minutes.
            _refreshTimer = new DispatcherTimer();
            _refreshTimer.Interval = TimeSpan.FromMinutes(30);
            _refreshTimer.Tick += RefreshTimerOnTick;
            _refreshTimer.Start();

            CacheManager.Initialize(DataDirectory);
            StatisticsManager.StartService();
            LogsManager.StartService();

            InstallAll = new DelegateCommand(OnInstallAll);
            ExitCommand = new DelegateCommand(OnExit);
            MinimizeCommand = new DelegateCommand(OnMinimize);
            RefreshCommand = new DelegateCommand(Refresh);
            ChangeLanguageCommand = new DelegateCommand<ELanguage?>(OnLanguageChanged);
            Softwares = new ObservableCollection<SoftwareViewModel>();
            CloseToolsCommand = new DelegateCommand(CloseTools);
            // The list is fetched off the UI thread because GetSoftwares does network and disk
            // work. Each item is added through the dispatcher because the bound
            // ObservableCollection must be changed on the UI thread.
            Task.Run(() =>
            {
                var softwares = GetSoftwares();
                foreach (var software in softwares)
                {
                    var svm = new SoftwareViewModel(software);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Softwares.Add(svm);
                    });
                    // The install state is resolved after the item is visible, so the entry shows
                    // up before its status is known.
                    svm.ResolveIsInstalled();
                }

            }).ContinueWith(task =>
            {
                // ContinueWith runs whether the load succeeded or faulted. The loading flag is
                // therefore always cleared, and Refresh stays a no-op until this point.
                _isInitialized = true;
                IsLoading = false;
            });
        }

        /// <summary>
        /// Called when the language has changed
        /// </summary>
        /// <param name="obj"></param>
        private void OnLanguageChanged(ELanguage? obj)
        {
            if (obj == null)
                return;
            CurrentLanguage = obj.Value;
        }

        /// <summary>
        /// Installs or updates every app that is not installed or has an update available
        /// </summary>
        private void OnInstallAll()
        {
            StatisticHelper.WriteStatistic(StatisticsName.AppInstalled, "InstallAll");
            foreach (var soft in Softwares)
            {
                // Only apps that are not installed or that have an update are touched. Each one
                // gets its own task, so installs run in parallel and do not block the UI thread.
                if (soft.Status == EStatus.NotInstalled || soft.Status == EStatus.UpdateAvailable)
                {
                    Task.Run(() =>
                    {
                        soft.InstallOrUpdate(soft.Name, soft.Name);
                    });
                }
            }
        }

        /// <summary>
        ///     Called when the minimize button has been clicked
        /// </summary>
        private void OnMinimize()
        {
            // Unlike OnExit, this minimizes the window instead of hiding it.
            if (Application.Current.MainWindow != null)
                Application.Current.MainWindow.WindowState = WindowState.Minimized;
            ManagerVisible = false;
        }

        /// <summary>
        /// Called each time the refresh timer has ticked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void RefreshTimerOnTick(object sender, EventArgs eventArgs)
        {
            Refresh();
        }

        /// <summary>
        /// Called when the exit button has clicked
        /// </summary>
        private void OnExit()
        {
            // Exit from the window only hides it, and the app keeps running in the tray. Shutdown
            // is done by the tray icon's exit command.
            if (Application.Current.MainWindow != null)
                Application.Current.MainWindow.Hide();
            ManagerVisible = false;
        }

        /// <summary>
        /// Clear the apps list
        /// </summary>
        public void Clear()
        {
            // The collection is bound to the UI, so it is cleared and released on the dispatcher
            // thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Softwares?.Clear();
                Softwares = null;
            });
            StatisticsManager.StopService();
            LogsManager.StopService();
            // Unhooking the tick handler keeps a later Initialize, which creates a new timer, from
            // leaving the old one calling Refresh.
            _refreshTimer.Stop();
            _refreshTimer.Tick -= RefreshTimerOnTick;
            ExitCommand = null;
            _isInitialized = false;
        }

        /// <summary>
        /// Refresh the apps list
        /// </summary>
        public void Refresh()
        {
            // A refresh does nothing before the first load completes or while another refresh
            // is still running. The check is made before the task, so that a refresh that does
            // nothing leaves the flags of the running one alone.
            if (!_isInitialized || _isRefreshing)
                return;

            _isRefreshing = true;
            Task.Run(async () =>
            {
                Connected = Common.CheckInternetConnection(10);

                // When offline, the list is not rebuilt. Known apps are only re-checked, and any
                // that already show an update are installed from what is available locally.
                if (!Connected)
                {
                    IsLoading = true;
                    foreach (var s in Softwares)
                    {
                        s.ResolveIsInstalled();
                        if (s.Status == EStatus.UpdateAvailable)
                        {
                            s.InstallOrUpdate(s.Name, s.Name);
                        }
                    }
                    IsLoading = false;
                    _isRefreshing = false;
                    return;
                }

                IsLoading = true;
                // Light mode skips cached files that already exist, so a timed refresh only
                // fetches what is missing.
                var softwares = this.GetSoftwares(true);

                string oldManagerPath;
                // The self-update is attempted only when this app was installed through Squirrel.
                // It is queued on the UI thread at Render priority, and the rest of the refresh
                // does not wait for it.
                if (AutoUpdaterUtils.IsInstalledWithSquirrel(PackageId, out oldManagerPath))
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(
                        () =>
                        {
                            AutoUpdaterUtils.AutoUpdate(PackageId, DefaultDirectory, UpdateUrl, null, null, Squirrel.ShortcutLocation.StartMenu | Squirrel.ShortcutLocation.Desktop);
                        }));

                var list = softwares.Select(soft => new SoftwareViewModel(soft)).ToList();
                // tmpList starts with every fresh entry that is not downloading and loses each one
                // that replaces an existing entry. What is left and not yet listed is new on the
                // server, and is added at the end.
                var tmpList = new List<SoftwareViewModel>(list.Where(s => s.Status != EStatus.Downloading));

                await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    // The loop walks a copy because Remove and Insert change Softwares while it
                    // runs. Entries that are downloading keep their old view model so their
                    // progress is not lost. A replacement is put back at the same index to keep
                    // the order. Entries with no match in the new list are dropped.
                    foreach (var currentSoft in new ObservableCollection<SoftwareViewModel>(Softwares).Where(s => s.Status != EStatus.Downloading))
                    {
                        int index = Softwares.IndexOf(currentSoft);
                        Softwares.Remove(currentSoft);
                        var cs = list.FirstOrDefault(app => app.Name == currentSoft.Name);
                        if (cs != null)
                        {
                            tmpList.Remove(cs);
                            Softwares.Insert(index, cs);
                            cs.ResolveIsInstalled();
                            if (cs.Status == EStatus.UpdateAvailable)
                            {
                                cs.InstallOrUpdate(cs.Name, cs.Name);
                            }
                        }
                    }
                    foreach (var newSoft in tmpList.Where(n => Softwares.All(s => s.Name != n.Name)))
                    {
                        Softwares.Add(newSoft);
                        newSoft.ResolveIsInstalled();
                    }
                }));
            }).ContinueWith((task) =>
            {
                IsLoading = false;
                _isRefreshing = false;
            });
        }

        /// <summary>
        /// Retrieve all the necessary data from the FTP repository
        /// </summary>
        public void RetrieveData(bool lightVersion = false)
        {
            Connected = Common.CheckInternetConnection(10);
            if (!Connected)
                return;
            try
            {
                // NLST returns only the entry names of the update folder, one app per line.
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["UpdateFTP"]);
                request.Credentials = new NetworkCredential(ConfigurationManager.AppSettings["FtpUser"],
                    Bellabex.LicenseCheck.Utils.DecryptString(ConfigurationManager.AppSettings["FtpPassword"], "="));
                request.Method = "NLST";

                var appsOnFtp = new List<string>();

                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    using (var r = new StreamReader(response.GetResponseStream()))
                    {
                        var line = r.ReadLine();
                        // Reading stops at the first empty line, so names after a blank line are
                        // ignored.
                        while (!string.IsNullOrEmpty(line))
                        {
                            appsOnFtp.Add(line);
                            line = r.ReadLine();
                        }
                    }
                }
                var downloads = new List<Task>();
                var cache = CacheManager.CurrentCache;
                // If the cache holds a folder that the server no longer lists, a new cache is
                // started instead of deleting the folder in place. The loop stops at the first
                // such folder.
                foreach (var directory in Directory.GetDirectories(cache))
                {
                    if (!appsOnFtp.Contains(Path.GetFileName(directory.TrimEnd(Path.DirectorySeparatorChar))))
                    {
                        CacheManager.SetNewCache();
                        cache = CacheManager.CurrentCache;
                        break;
                    }
                }
                foreach (var app in appsOnFtp)
                {
                    // The manager's own package is not a listed tool.
                    if (app == PackageId)
                        continue;
                    var path = Path.Combine(cache, app);
                    // Any server name that resolves outside the cache folder, such as one with
                    // "..", is skipped.
                    if (!IsInsideDirectory(cache, path))
                        continue;
                    var url = UpdateUrl + app;

                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    // The three downloads start at once. All tasks across every app are awaited
                    // together below.
                    Task logoDownload = DownloadIfNewerAsync(new Uri(url + "/logo.ico"), Path.Combine(path, "logo.ico"), lightVersion);
                    Task descriptionDownload = DownloadIfNewerAsync(new Uri(url + "/descr.txt"), Path.Combine(path, "descr.txt"), lightVersion);
                    Task declinationsDownload = DownloadIfNewerAsync(new Uri(url + "/declinations.xml"), Path.Combine(path, "declinations.xml"), lightVersion);

                    downloads.Add(logoDownload);
                    downloads.Add(descriptionDownload);
                    downloads.Add(declinationsDownload);

                    // Variants are handled once the declinations file is downloaded; WaitAny does
                    // not throw, a failed download is raised by WaitAll below. Their list is read
                    // from the server URL, not from the local copy.
                    Task.WaitAny(declinationsDownload);
                    if (File.Exists(Path.Combine(path, "declinations.xml")))
                    {
                        foreach (var keyValuePair in GetDeclinations(url + "/declinations.xml"))
                        {
                            if (!IsInsideDirectory(path, path + "/" + keyValuePair.Key))
                                continue;
                            if (!Directory.Exists(path + "/" + keyValuePair.Key))
                            {
                                Directory.CreateDirectory(path + "/" + keyValuePair.Key);
                            }
                            Task declinationLogoDownload = DownloadIfNewerAsync(new Uri(url + "/" + keyValuePair.Key + "/logo.ico"), Path.Combine(path + "/" + keyValuePair.Key, "logo.ico"), lightVersion);
                            Task declinationDescriptionDownload = DownloadIfNewerAsync(new Uri(url + "/" + keyValuePair.Key + "/descr.txt"), Path.Combine(path + "/" + keyValuePair.Key, "descr.txt"), lightVersion);
                            downloads.Add(declinationLogoDownload);
                            downloads.Add(declinationDescriptionDownload);
                        }
                    }
                }
                // If any download fails, WaitAll throws an AggregateException. It is caught below
                // and logged, like every other error in this method.
                Task.WaitAll(downloads.ToArray());
            }
            catch (Exception ex)
            {
                NLog.LogManager.GetCurrentClassLogger().Error(ex);
            }
        }

        /// <summary>
        /// Clean the cache.
        /// Only relevant apps will be kept
        /// </summary>
        /// <param name="cachePath">The path to the cache</param>
        /// <param name="appsOnFtp">The apps retrieved from the server</param>
        private void CleanCache(string cachePath, List<string> appsOnFtp)
        {
            // A folder that cannot be deleted causes a fresh cache to be started, and the loop
            // then carries on.
            foreach (var directory in Directory.GetDirectories(cachePath))
            {
                if (!appsOnFtp.Contains(Path.GetFileName(directory.TrimEnd(Path.DirectorySeparatorChar))))
                {
                    try
                    {
                        Directory.Delete(directory, true);
                    }
                    catch (Exception ex)
                    {
                        NLog.LogManager.GetCurrentClassLogger().Error(ex, "Error while cleaning the cache\n");
                        CacheManager.SetNewCache();
                    }
                }
            }
        }

        /// <summary>
        /// Check the creation date of the file before download it
        /// </summary>
        /// <param name="address">The address of the remote file</param>
        /// <param name="localPath">The local path of the downloaded file</param>
        /// <returns></returns>
        private Task DownloadIfNewerAsync(Uri address, string localPath, bool lightVersion = false)
        {
            // In light mode an existing file is never re-checked against the server.
            if (lightVersion && File.Exists(localPath))
                return Task.FromResult(0);

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(address);
            req.Method = "HEAD";
            try
            {
                using (var resp = (HttpWebResponse)req.GetResponse())
                {

                    // When the local file is missing, GetLastWriteTime returns a date in 1601, so
                    // any server date is newer and the file is downloaded.
                    if (resp.LastModified > File.GetLastWriteTime(localPath))
                    {
                        var c = new WebClient();
                        // The task is returned without being awaited. The caller waits on it, and
                        // the WebClient is not disposed here.
                        return c.DownloadFileTaskAsync(address, localPath);
                    }
                }
            }
            catch (WebException)
            {
                Console.WriteLine("fichier inexistant");
                return Task.FromResult(0);
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Return the list of apps in the cache
        /// </summary>
        /// <returns></returns>
        public List<SoftwareDataModel> GetSoftwares(bool lightVersion = false)
        {
            // Every call goes to the server first, so this must not be called on the UI thread.
            RetrieveData(lightVersion);
            List<SoftwareDataModel> softwares = new List<SoftwareDataModel>();

            try
            {
                foreach (var directory in Directory.GetDirectories(CacheManager.CurrentCache))
                {
                    if (directory == PackageId)
                        continue;
                    var software = new SoftwareDataModel();
                    software.Name = Path.GetFileName(directory);
                    software.Icon = directory + "/logo.ico";

                    // Here the variant list comes from the local copy that RetrieveData just
                    // downloaded.
                    if (File.Exists(directory + "/declinations.xml"))
                    {
                        var declinations = this.GetDeclinations(directory + "/declinations.xml");
                        if (declinations != null)
                        {
                            software.Declinations = new List<SoftwareDataModel>();
                            foreach (var keyValuePair in declinations)
                            {
                                // Variant keys that resolve outside the app folder are skipped,
                                // the same as during download.
                                if (!IsInsideDirectory(directory, directory + "/" + keyValuePair.Key))
                                    continue;
                                var declination = new SoftwareDataModel();
                                declination.Name = Path.GetFileName(directory + "/" + keyValuePair.Key);
                                declination.Icon = directory + "/" + keyValuePair.Key + "/logo.ico";
                                declination.DisplayName = keyValuePair.Value;
                                if (File.Exists(directory + "/" + keyValuePair.Key + "/descr.txt"))
                                {
                                    string desc;
                                    string url;
                                    using (FileStream fs = new FileStream(directory + "/" + keyValuePair.Key + "/descr.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                    using (StreamReader reader = new StreamReader(fs))
                                    {
                                        // In descr.txt the first line is the tool's URL and the
                                        // rest of the file is its description. FileShare.ReadWrite
                                        // lets the file be read while a download may still be
                                        // writing it.
                                        url = reader.ReadLine();
                                        desc = reader.ReadToEnd();
                                    }
                                    declination.Url = url;
                                    declination.Description = desc;
                                }
                                software.Declinations.Add(declination);
                            }
                        }
                    }

                    // Each app folder must contain descr.txt. A missing file throws, and the catch
                    // below resets the cache and returns only the apps read so far.
                    using (FileStream fs = new FileStream(directory + "/descr.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (StreamReader reader = new StreamReader(fs))
                    {
                        string url = reader.ReadLine();
                        string descr = reader.ReadToEnd();
                        software.Url = url;
                        software.Description = descr;
                    }
                    softwares.Add(software);
                }
            }
            catch (Exception ex)
            {
                // On any error the result holds only the apps built before the failure, and a new
                // cache is used on the next pass.
                NLog.LogManager.GetCurrentClassLogger().Error(ex, "Error while creating the application list\n");
                CacheManager.SetNewCache();
            }
            return softwares;
        }

        /// <summary>
        /// Get declinations list
        /// </summary>
        /// <param name="file">The xml file to load</param>
        /// <returns>The list of declinations</returns>
        private List<KeyValuePair<string, string>> GetDeclinations(string file)
        {
            IEnumerable<XElement> elements;
            // DTDs and external resolution are turned off, so a declinations file cannot pull in
            // other files or URLs.
            using (XmlReader xmlReader = XmlReader.Create(file, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                elements = XElement.Load(xmlReader).Elements("Declination");
            }
            List<KeyValuePair<string, string>> declinations = new List<KeyValuePair<string, string>>();
            foreach (XElement element in elements)
            {
                // The element text is the variant's subfolder name, and displayName is its label.
                // An element without displayName throws a NullReferenceException.
                declinations.Add(new KeyValuePair<string, string>(element.Value, element.Attribute("displayName").Value));
            }
            return declinations;
        }

        /// <summary>
        /// Indicates if a path lies below the given base directory
        /// </summary>
        /// <param name="baseDirectory">The base directory</param>
        /// <param name="path">The path to check</param>
        /// <returns>True if the path is below the base directory</returns>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            // A separator is appended so that a sibling with a shared prefix does not match. For
            // example, "C:\cache\app2" does not start with "C:\cache\app\". The comparison ignores
            // case, as Windows paths do.
            var basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Close all the other tool's windows
        /// Used to hide the details of an other tools
        /// </summary>
        public void CloseTools()
        {
            // This iterates the backing field, so it throws if it runs after Clear has set the
            // list to null.
            foreach (var soft in this._softwares)
                soft.ToolIsExpanded = false;
        }

        /// <summary>
        /// Close all the other tool's windows except one
        /// </summary>
        /// <param name="exceptThisSoft">The software to keep open</param>
        public void CloseToolsExcept(SoftwareViewModel exceptThisSoft)
        {
            foreach (var soft in this._softwares)
                if (soft != exceptThisSoft)
                    soft.ToolIsExpanded = false;
        }
    }
}
