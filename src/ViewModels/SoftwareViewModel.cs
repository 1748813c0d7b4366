/*
 * Wraps one software entry for the UI and drives its install, update, launch and removal. The
 * constructor builds a child view model for each declination, each pointing back through Parent,
 * and subscribes to locale changes so the error text is looked up again in LocalizableStrings.
 * OnTouch acts on Status: it installs or updates, toggles the variant list, starts the shortcut
 * found in the install folder, or offers removal. InstallOrUpdate hands the package download to
 * the auto-updater, optionally fetches a data archive for the second half of the progress bar,
 * then calls ResolveIsInstalled after a delay. ResolveIsInstalled reads the current user's
 * Uninstall registry key to set Status, InstallPath, Version and icon, and checks the update
 * server when connected.
 */
namespace Manager.Core.ViewModels
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Input;
  using Norbezo.Archive;
  using Norbezo.Extensions;
  using Norbezo.Statistics;
  using Norbezo.UiElements;
  using Norbezo.Utils;
  using Manager.Core.Helpers;
  using Manager.Core.Models;
  using Manager.Core.Resources;
  using Prism.Commands;
  using NLog;

  [DebuggerDisplay("{_name}")]
  public class SoftwareViewModel : Norbezo.ViewModels.BaseViewModel
  {
    #region Fields
    private string _icon;
    private string _description;
    private string _name;
    private string _installPath;
    private string _version;
    private EStatus _status;
    private string _moreInfoUrl;
    private int _downloadProgress;
    private string _errorMessage;
    /// <summary>
    /// Resource key of the current error, kept so the message can be looked up again when the
    /// language changes.
    /// </summary>
    private string _errorType;
    private bool _toolIsExpanded;
    /// <summary>
    /// Flipped by OnTouch in the Multi state and cleared when a variant starts installing, so it
    /// works as an on/off flag rather than a count of variants.
    /// </summary>
    private bool _hasDeclinations;
    private string _displayName;
    /// <summary>
    /// Set on the variant view models built in the constructor; null for a top-level entry unless
    /// assigned.
    /// </summary>
    private SoftwareViewModel _parent;
    /// <summary>
    /// Icon given at construction, restored whenever no variant is found installed, because Icon is
    /// switched to the installed variant's icon.
    /// </summary>
    private string _mainIcon;
    private List<SoftwareViewModel> _declinations;

    #endregion


    #region Properties

    /// <summary>
    /// Getter/Setter for Declinations
    /// </summary>
    public List<SoftwareViewModel> Declinations
    {
      get { return _declinations; }
      set
      {
        _declinations = value;
        OnPropertyChanged("Declinations");
      }
    }

    /// <summary>
    /// Getter/Setter for DisplayName
    /// </summary>
    public string DisplayName
    {
      get { return _displayName; }
      set
      {
        _displayName = value;
        OnPropertyChanged("DisplayName");
      }
    }

    /// <summary>
    /// Getter/Setter for Name
    /// </summary>
    public string Name
    {
      get { return _name; }
      set
      {
        _name = value;
        OnPropertyChanged("Name");
      }
    }

    /// <summary>
    /// Getter/Setter for Description
    /// </summary>
    public string Description
    {
      get { return _description; }
      set
      {
        _description = value;
        OnPropertyChanged("Description");
      }
    }

    /// <summary>
    /// Getter/Setter for Icon
    /// </summary>
    public string Icon
    {
      get { return _icon; }
      set
      {
        _icon = value;
        OnPropertyChanged("Icon");
      }
    }

    /// <summary>
    /// Getter/Setter for InstallPath
    /// </summary>
    public string InstallPath
    {
      get { return _installPath; }
      set
      {
        _installPath = value;
        OnPropertyChanged("InstallPath");
      }
    }

    /// <summary>
    /// Getter/Setter for Version
    /// </summary>
    public string Version
    {
      get { return _version; }
      set
      {
        _version = value;
        OnPropertyChanged("Version");
      }
    }

    /// <summary>
    /// Getter/Setter for MoreInfoUrl
    /// </summary>
    public string MoreInfoUrl
    {
      get { return _moreInfoUrl; }
      set
      {
        _moreInfoUrl = value;
        OnPropertyChanged("MoreInfoUrl");
      }
    }

    /// <summary>
    /// Getter/Setter for Status
    /// </summary>
    public EStatus Status
    {
      get { return _status; }
      set
      {
        _status = value;
        OnPropertyChanged("Status");
      }
    }

    /// <summary>
    /// Getter/Setter for DownloadProgress
    /// </summary>
    public int DownloadProgress
    {
      get { return _downloadProgress; }
      set
      {
        _downloadProgress = value;
        OnPropertyChanged("DownloadProgress");
      }
    }

    /// <summary>
    /// Getter/Setter for ErrorMessage
    /// </summary>
    public string ErrorMessage
    {
      get { return _errorMessage; }
      set
      {
        if (value != null)
        {
          // The value is the name of a static LocalizableStrings property, for example
          // "Error_Connexion"; reflection reads it so the text comes in the current resource
          // culture, and the key is kept in _errorType.
          _errorMessage = typeof(LocalizableStrings).GetProperty(value).GetValue(null, null).ToString();
          _errorType = value;
        }
        else
        {
          // Null clears both the text and the key, so a later locale change shows nothing.
          _errorMessage = null;
          _errorType = null;
        }

        OnPropertyChanged("ErrorMessage");
      }
    }

    /// <summary>
    /// Getter/Setter for ToolIsExpanded
    /// </summary>
    public bool ToolIsExpanded
    {
      get { return _toolIsExpanded; }
      set
      {
        _toolIsExpanded = value;
        OnPropertyChanged("ToolIsExpanded");
      }
    }

    /// <summary>
    /// Getter/Setter for HasDeclinations
    /// </summary>
    public bool HasDeclinations
    {
      get { return _hasDeclinations; }
      set
      {
        _hasDeclinations = value;
        OnPropertyChanged("HasDeclinations");
      }
    }

    /// <summary>Getter/Setter for the TouchCommand</summary>
    public ICommand TouchCommand { get; set; }

    /// <summary>Getter/Setter for the RequestNavigateCommand</summary>
    public ICommand RequestNavigateCommand { get; set; }

    /// <summary>Getter/Setter for the UninstallCommand</summary>
    public ICommand UninstallCommand { get; set; }

    /// <summary>Getter/Setter for the SubscribeLicenseCommand</summary>
    public ICommand SubscribeLicenseCommand { get; set; }

    /// <summary>Getter/Setter for the ToolCommand</summary>
    public ICommand ToolCommand { get; set; }

    /// <summary>
    /// Getter/Setter for Parent
    /// </summary>
    public SoftwareViewModel Parent
    {
      get { return _parent; }
      set
      {
        _parent = value;
        OnPropertyChanged("Parent");
      }
    }

    #endregion
    #region Constructors and Destructors

    /// <summary>Constructor of SoftwareViewModel</summary>
    public SoftwareViewModel(string name, string descr, string url, string iconPath, List<SoftwareDataModel> declinations, string displayName)
    {
      // Setting class value
      this.Name = name;
      this.Description = descr;
      this.MoreInfoUrl = url;
      // DisplayName starts as the name and is replaced only when a display name is given.
      this.DisplayName = name;

      if (displayName != null)
      {
        this.DisplayName = displayName;
      }

      if (declinations != null)
      {
        // Each variant becomes its own view model with Parent set to this. When no declinations
        // are given, Declinations stays null, which the other methods use to tell a single tool
        // from a tool with variants.
        this.Declinations = new List<SoftwareViewModel>(declinations.Select(d => new SoftwareViewModel(d) { Parent = this }));
      }

      this.Icon = iconPath;
      _mainIcon = iconPath;
      this.TouchCommand = new DelegateCommand<string>(this.OnTouch);
      this.RequestNavigateCommand = new DelegateCommand(this.OnRequestNavigate);
      // The uninstall command and the tool command both run the same confirmation with the
      // standard removal message.
      this.UninstallCommand = new DelegateCommand(() => this.OnUninstall(LocalizableStrings.MessageBox_Suppr));
      this.ToolCommand = new DelegateCommand(() => this.OnUninstall(LocalizableStrings.MessageBox_Suppr));
      // On a locale change the handler feeds _errorType back through the ErrorMessage setter, so
      // the shown error switches language.
      Norbezo.Localization.ResourceManagerService.LocaleChanged += this.ResourceManagerServiceOnLocaleChanged;
    }

    /// <summary>Constructor of SoftwareViewModel</summary>
    public SoftwareViewModel(SoftwareDataModel app)
      : this(app.Name, app.Description, app.Url, app.Icon, app.Declinations, app.DisplayName)
    {

    }
    #endregion


    #region Methods

    #region Commands
    /// <summary>
    /// Does nothing for a tool that is NotInstalled. Otherwise it asks Yes/No and, on Yes, records
    /// a statistic, uninstalls the package from the folder above InstallPath, and with deleteData
    /// also removes the tool's folders under the common application data directory.
    /// </summary>
    public void OnUninstall(string message, bool deleteData = true)
    {
      if(Status == EStatus.NotInstalled)
        return;
      var result = DymMessageBox.Show(message, LocalizableStrings.MessageBox_Title, MessageBoxButton.YesNo);

      if(result == MessageBoxResult.Yes)
      {
        StatisticHelper.WriteStatistic(StatisticsName.AppUninstalled, Name);

        AutoUpdaterUtils.UninstallPackage(Name, Path.GetDirectoryName(InstallPath), ManagerViewModel.UpdateUrl);
        if(deleteData)
        {
          // Data folders are deleted recursively; any delete failure is swallowed so the rest of
          // the uninstall still runs.
          if(Directory.Exists(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Bellabex\\" + Name))
          {
            try
            {
              Directory.Delete(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Bellabex\\" + Name, true);
            }
            catch(Exception) { }
          }

          if(Directory.Exists(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Bellabex\\Launcher\\" + Name))
          {
            try
            {
              Directory.Delete(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Bellabex\\Launcher\\" + Name, true);
            }
            catch(Exception) { }
          }
        }

        // The registry state is read again after one second on a continuation, while
        // ToolIsExpanded is reset right away.
        Task.Delay(1000).ContinueWith((task) =>
        {
          ResolveIsInstalled();
        });
        ToolIsExpanded = false;
      }
    }

    private void OnRequestNavigate()
    {
      // Records the statistic as "name@url", then hands MoreInfoUrl to Process.Start.
      StatisticHelper.WriteStatistic(StatisticsName.WebSiteRequested, Name + "@" + MoreInfoUrl);
      Process.Start(MoreInfoUrl);
    }

    private void OnTouch(string mainApp)
    {
      // Any earlier error is cleared before each action.
      ErrorMessage = null;
      switch(Status)
      {
        case EStatus.NotInstalled:
        case EStatus.UpdateAvailable:
          // A non-empty mainApp marks a variant: mainApp is the parent package and this Name is
          // the variant. Without it the tool installs under its own name for both parts.
          if(!mainApp.IsNullOrEmpty())
          {
            InstallOrUpdate(mainApp, this.Name);
          }
          else
          {
            InstallOrUpdate(Name, Name);
          }
          break;

        case EStatus.Multi:
          // When the list is about to open (flag false), each variant's install state is refreshed
          // first; the flag flips in both directions.
          if(!HasDeclinations)
          {
            foreach(var declination in Declinations)
            {
              declination.ResolveIsInstalled();
            }
          }
          HasDeclinations = !HasDeclinations;
          break;

        case EStatus.Installed:
          if(Directory.Exists(InstallPath))
          {
            // Starts the first .lnk file found directly in InstallPath and minimizes the manager.
            // The return skips the ToolIsExpanded reset; with no shortcut the loop ends and the
            // method falls through.
            foreach(string f in Directory.GetFiles(InstallPath))
            {
              if(Path.GetExtension(f) == ".lnk")
              {
                StatisticHelper.WriteStatistic(StatisticsName.AppStarted, Name);
                try
                {
                  Process.Start(f);
                  ManagerViewModel.Instance.MinimizeCommand.Execute(null);
                }
                catch(Exception)
                {
                  ErrorMessage = "Error_Exception";
                }
                return;
              }
            }
          }
          else
          {
            // A missing install folder on an Installed tool leads to the "already removed" prompt,
            // and data folders are kept.
            OnUninstall(LocalizableStrings.MessageBox_BadSuppr, false);
          }
          break;
      }

      ToolIsExpanded = false;
    }
    #endregion

    private void ResourceManagerServiceOnLocaleChanged(object sender, Norbezo.Localization.LocaleChangedEventArgs e)
    {
      this.ErrorMessage = _errorType;
    }

    public void InstallOrUpdate(String mainAppName, String declinationName)
    {
      // Connectivity is checked again on every call and stored in the shared ManagerViewModel
      // state, which ResolveIsInstalled also reads.
      ManagerViewModel.Connected = Common.CheckInternetConnection(10);
      if(!ManagerViewModel.Connected)
      {
        // Offline, a NotInstalled tool becomes NotAvailable with the connection error and an
        // UpdateAvailable tool falls back to Installed; other states are left unchanged.
        if(Status == EStatus.NotInstalled)
        {
          Status = EStatus.NotAvailable;
          ErrorMessage = "Error_Connexion";
        }

        if(Status == EStatus.UpdateAvailable)
          Status = EStatus.Installed;

        return;
      }

      try
      {
        bool dataNeeded = false;

        if(Status == EStatus.NotInstalled)
        {
          StatisticHelper.WriteStatistic(StatisticsName.AppInstalled, mainAppName);

          // Only a fresh install asks the server whether a data archive exists at UpdateUrl +
          // main/declination/data.dym, so updates never download data.
          dataNeeded = Common.FileExistOnUrl(ManagerViewModel.UpdateUrl + mainAppName + "/" + declinationName + "/data.dym");
        }
        else
        {
          StatisticHelper.WriteStatistic(StatisticsName.AppUpdated, mainAppName);
        }

        // Set before the download starts so that ResolveIsInstalled returns early while the
        // download is running.
        this.Status = EStatus.Downloading;

        string packageId = mainAppName;

        // For variant "Pro" of tool "Suite", packageId becomes "Suite/Pro" and the parent also
        // shows Downloading. A tool with variants updating itself uses its name plus the variant
        // currently marked Installed.
        if(this.Parent != null)
        {
          packageId = mainAppName + "/" + declinationName;
          Parent.Status = EStatus.Downloading;
          Parent.HasDeclinations = false;
        }
        else if(this.Declinations != null)
        {
          packageId = Name + "/" + this.Declinations.FirstOrDefault(d => d.Status == EStatus.Installed).Name;
        }

        // For a variant, progress is reported on the parent. When a data archive will follow, the
        // package fills only the first half of the bar, so 80 shows as 40.
        AutoUpdaterUtils.AutoUpdateDeclinationApp(packageId, mainAppName, ManagerViewModel.DefaultDirectory, ManagerViewModel.UpdateUrl, (i) =>
        {
          if(Parent != null)
          {
            if(dataNeeded)
              Parent.DownloadProgress = i / 2;
            else
              Parent.DownloadProgress = i;
          }
          else
          {
            if(dataNeeded)
              DownloadProgress = i / 2;
            else
              DownloadProgress = i;
          }
        }
          ,
          () =>
          {
            // For variant packages, the updater's packages folder under the main app name is moved
            // to the packageId folder under Program Files (x86), replacing any folder already
            // there.
            if(Parent != null || Declinations != null)
            {
              if(Directory.Exists(Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86) + "\\Bellabex\\" + packageId + "\\packages"))
              {
                Directory.Delete(Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86) + "\\Bellabex\\" + packageId + "\\packages", true);
              }

              Directory.Move(Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86) + "\\Bellabex\\" + mainAppName + "\\packages", Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86) + "\\Bellabex\\" + packageId + "\\packages");
            }

            // AppStarter.exe from the working directory is copied into the main app's folder under
            // DefaultDirectory, overwriting any older copy.
            var appStarterPath = ManagerViewModel.DefaultDirectory + mainAppName + "\\AppStarter.exe";
            File.Copy("AppStarter.exe", appStarterPath, true);

            this.DownloadProgress = 100;

            if(dataNeeded)
            {
              using(var webClient = new System.Net.WebClient())
              {
                webClient.DownloadProgressChanged += (sender, args) =>
                {
                  // The data archive fills the second half of the bar: 40% of the archive shows 50
                  // + 20 = 70.
                  DownloadProgress = 50 + (args.ProgressPercentage / 2);
                };
                webClient.DownloadFileCompleted += (sender, args) =>
                {
                  // A failed download leaves nothing to extract: the tool stays installed without its data and the error is shown.
                  if(args.Error == null && !args.Cancelled)
                    GzipManager.ExtractZipFile(Path.Combine(Path.GetTempPath(), mainAppName) + @"\data.dym", System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Dymension\", null);
                  else
                    ErrorMessage = "Error_Exception";
                  // Whatever the outcome of the data download, the progress bar is reset and the
                  // tool is marked Installed.
                  DownloadProgress = 0;
                  Status = EStatus.Installed;

                  // After one second the registry is read again; the parent's updates go through
                  // the application dispatcher because the continuation may run off the UI thread.
                  Task.Delay(1000).ContinueWith((task) =>
                  {
                    this.ResolveIsInstalled();
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                      if(this.Parent != null)
                      {
                        Parent.HasDeclinations = false;
                        Parent.ResolveIsInstalled();
                        Parent.DownloadProgress = 0;
                        Parent.Status = EStatus.Installed;
                      }
                    });
                  });
                };
                // The download goes into a temp folder named after the main app, created first if
                // it does not exist.
                if(!Directory.Exists(Path.Combine(Path.GetTempPath(), mainAppName)))
                {
                  Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), mainAppName));
                }
                // Starts the asynchronous download; extraction into the common application data
                // folder happens in the completion handler above.
                webClient.DownloadFileAsync(new Uri(ManagerViewModel.UpdateUrl + mainAppName + "/" + declinationName + @"/data.dym"), Path.Combine(Path.GetTempPath(), mainAppName) + @"\data.dym");
              }
            }
            else
            {
              // Without a data archive, the bar resets and the same delayed refresh of this entry
              // and its parent follows.
              this.DownloadProgress = 0;
              this.Status = EStatus.Installed;
              Task.Delay(1000).ContinueWith((task) =>
              {
                this.ResolveIsInstalled();
                Application.Current.Dispatcher.Invoke(() =>
                {
                  if(this.Parent != null)
                  {
                    Parent.HasDeclinations = false;
                    Parent.ResolveIsInstalled();
                    Parent.DownloadProgress = 0;
                    Parent.Status = EStatus.Installed;
                  }
                });
              });
            }
          }, Squirrel.ShortcutLocation.StartMenu);
      }
      catch(UnauthorizedAccessException)
      {
        // Insufficient rights get their own message; any other exception shows the generic error.
        ErrorMessage = "Error_UnauthorizedAccess";
      }
      catch(Exception)
      {
        ErrorMessage = "Error_Exception";
      }
    }

    public async void ResolveIsInstalled()
    {
      try
      {
        // Skipped while downloading, so a pending install keeps its Downloading status.
        if(Status == EStatus.Downloading)
          return;

        const string uninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        // Reads the current user's Uninstall key. If the key is missing, Status is left as it is.
        using(var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(uninstallKeyPath))
        {
          if(key == null)
            return;

          var subKeyNames = key.GetSubKeyNames();

          foreach(var subKeyName in subKeyNames)
          {
            var appName = Name;
            if(Parent != null)
              appName = Parent.Name;

            // A key is matched when its name contains the tool name (the parent's name for a
            // variant). This is a substring test, and the first matching key is the one used.
            if(!subKeyName.Contains(appName))
              continue;

            using(var subkey = key.OpenSubKey(subKeyName))
            {
              if(Declinations != null)
              {
                bool isSet = false;
                foreach(var declination in Declinations)
                {
                  // A variant counts as installed when the InstallLocation folder has a
                  // subdirectory whose path ends with the variant's name; the tool then takes that
                  // variant's icon and a combined name such as "Suite Pro".
                  if(Directory.GetDirectories(subkey.GetValue("InstallLocation").ToString()).FirstOrDefault(f => f.EndsWith(declination.Name)) != null)
                  {
                    Status = EStatus.Installed;
                    declination.Status = EStatus.Installed;
                    isSet = true;
                    Icon = declination.Icon;
                    DisplayName = Name + " " + declination.DisplayName;
                  }
                  else
                  {
                    declination.Status = EStatus.NotInstalled;
                  }

                  // isSet is checked after each variant. Multi and the main icon are therefore
                  // applied while no variant so far has matched, and are overwritten once one
                  // does.
                  if(!isSet)
                  {
                    this.Status = EStatus.Multi;
                    this.Icon = _mainIcon;
                  }
                }
              }

              // InstallLocation and DisplayVersion are read from the matched key as strings.
              InstallPath = subkey.GetValue("InstallLocation").ToString();
              Version = subkey.GetValue("DisplayVersion").ToString();

              if(ManagerViewModel.Connected)
              {
                var fullname = Name;

                // A variant copies its path, version, icon and combined name onto the parent, and
                // its update check uses "Parent/Name".
                if(Parent != null)
                {
                  fullname = Parent.Name + "/" + Name;
                  Parent.InstallPath = InstallPath;
                  Parent.Version = subkey.GetValue("DisplayVersion").ToString();
                  Parent.Icon = Icon;
                  Parent.DisplayName = Parent.Name + " " + DisplayName;
                }

                if(Declinations != null)
                {
                  var installed = Declinations.FirstOrDefault(d => d.Status == EStatus.Installed);
                  // No variant's folder was found: the tool stays Multi, with nothing to check for an update.
                  if(installed == null)
                    return;
                  // For a tool with variants, the update check targets the installed variant, for
                  // example "Suite/Pro".
                  fullname = Name + "/" + installed.Name;
                  Icon = installed.Icon;
                }

                // Asks the update server about this package in the folder above InstallPath; true
                // sets UpdateAvailable, false sets Installed.
                var result = await AutoUpdaterUtils.CheckUpdate(fullname, Path.GetDirectoryName(InstallPath), ManagerViewModel.UpdateUrl);
                this.Status = result ? EStatus.UpdateAvailable : EStatus.Installed;
              }
              else
              {
                // Offline, a found entry is marked Installed without any update check.
                this.Status = EStatus.Installed;
              }

              return;
            }
          }

          // No key matched. Online, a single tool becomes NotInstalled and a tool with variants
          // returns to Multi with its own icon and name; offline, it becomes NotAvailable with the
          // connection error.
          if(ManagerViewModel.Connected)
          {
            if(Declinations == null)
            {
              Status = EStatus.NotInstalled;
            }
            else
            {
              Status = EStatus.Multi;
              Icon = _mainIcon;
              DisplayName = Name;
            }
          }
          else
          {
            Status = EStatus.NotAvailable;
            ErrorMessage = "Error_Connexion";
          }
        }
      }
      catch(InvalidOperationException ex)
      {
        // Both catch blocks show the generic error; InvalidOperationException is logged as a
        // warning and anything else as an error. Because the method is async void, a failure in
        // the awaited update check also lands here.
        ErrorMessage = "Error_Exception";
        LogManager.GetCurrentClassLogger().Warn(ex);

      }
      catch(Exception ex)
      {
        ErrorMessage = "Error_Exception";
        LogManager.GetCurrentClassLogger().Error(ex);

      }
    }

    #endregion
  }
}
