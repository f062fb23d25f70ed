/*
 * A partial WPF view model for the programming screen. It holds the engines and child view models
 * that MEF imports, and exposes bindable state for pages, the block palette, the console,
 * monitoring, simulation, users and connection limits, plus command and popup-request members.
 * Setters go through SetProperty, and several cascade: IsConnected re-notifies the enable flags
 * derived from it, the pan and text tools switch each other off, and ActivePage updates the
 * subroutine and project flags before raising ActivePageChanged. Layout preferences live in
 * application settings and are saved on each set. Connection capacity combines the user's tier,
 * the project's scan-time limit and the drive's own limit.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenvarelLib.Logging;
using RenvarelLib.Threading;
using FenriRix.Base;
using FenriRix.Base.Data;
using FenriRix.Core;
using FenriRix.CustomControls;
using FenriRix.Enums;
using FenriRix.Models;
using FenriRix.Popups;
using FenriRix.UIHelperClasses;
using FenriRix.Utilities;

#endregion

namespace FenriRix.Screens
{
  [Export]
  public partial class ProgrammingViewModel : ScreenViewModel
  {
    #region IMPORTED

    /// <summary>
    /// MEF fills these property imports after the constructor has run, so they are still null
    /// inside the constructor.
    /// </summary>
    [Import]
    private IParameterEngine ParameterEngine { get; set; }

    [Import]
    private IDatabaseEngine DatabaseEngine { get; set; }

    [Import]
    private ICommunicationEngine CommunicationEngine { get; set; }

    [Import]
    private IDriveStateEngine DriveStateEngine { get; set; }

    [Import]
    private ICompilationEngine CompilationEngine { get; set; }

    [Import]
    private IOutputConsole OutputConsole { get; set; }

    [Import]
    private SearchViewModel SearchViewModel { get; set; }

    [Import]
    private CommunicationSetupViewModel CommunicationSetupViewModel { get; set; }

    /// <summary>
    /// Derived types can read these two child view models, but only composition assigns them
    /// because the setter is private.
    /// </summary>
    [Import]
    protected AddRemoveUserViewModel AddRemoveUserViewModel { get; private set; }

    [Import]
    protected ProjectPropertiesViewModel ProjectPropertiesViewModel { get; private set; }

    [Import]
    private IUpdateEngine UpdateEngine { get; set; }

    #endregion Imports

    #region PUBLIC

    #region Events

    /// <summary>
    /// Raised by the ActivePage setter with null arguments on every assignment, including one that
    /// repeats the current page.
    /// </summary>
    public event EventHandler ActivePageChanged;

    /// <summary>
    /// These carry no payload; raising one only signals the listener to show the matching popup,
    /// and nothing here waits for a result.
    /// </summary>
    public event EventHandler
      OpenNewProjectPopup,
      OpenProjectPropertiesPopup,
      OpenConnectionSettingsPopup,
      OpenSearchPopupRequested;

    /// <summary>
    /// Unlike the plain popup events, this one passes a NotificationPopupType so a single handler
    /// can serve several notifications.
    /// </summary>
    public event EventHandler<NotificationPopupType> NotificationPopupEvent;

    public event EventHandler
      OpenAddNewUserPopup,
      OpenRemoveUserPopup;

    public event EventHandler<RenamePopupEventArgs> RenamePopup;

    public event EventHandler
      OpenExportPopup,
      OpenExcelExportPopup;

    public event EventHandler<bool> SubroutinePopup;

    public event EventHandler OpenAboutDwezPopup;

    #endregion Events

    #region Properties

    /// <summary>
    /// The auto-update members have private setters, so only this class reports update progress and
    /// speed.
    /// </summary>
    public bool AutoUpdateInProgress
    {
      get
      {
        return _AutoUpdateInProgress;
      }
      private set
      {
        SetProperty(ref _AutoUpdateInProgress, value, nameof(AutoUpdateInProgress));
      }
    }

    public double AutoUpdatePercent
    {
      get
      {
        return _AutoUpdatePercent;
      }
      private set
      {
        SetProperty(ref _AutoUpdatePercent, value, nameof(AutoUpdatePercent));
      }
    }

    public string DownloadSpeed
    {
      get
      {
        return _DownloadSpeed;
      }
      private set
      {
        SetProperty(ref _DownloadSpeed, value, nameof(DownloadSpeed));
      }
    }

    /// <summary>
    /// The setter also notifies SecondaryUsersVisibility, because that property has no field of its
    /// own and bindings would otherwise keep the old value.
    /// </summary>
    public string PrimaryUserName
    {
      get
      {
        return _primaryUserName;
      }
      set
      {
        SetProperty(ref _primaryUserName, value, nameof(PrimaryUserName));
        FirePropertyChanged(nameof(SecondaryUsersVisibility));
      }
    }

    /// <summary>
    /// Computed on every read from PrimaryUserName: Visible only when IsProUser accepts that name,
    /// Collapsed otherwise.
    /// </summary>
    public Visibility SecondaryUsersVisibility
    {
      get
      {
        return StaticMethods.IsProUser(PrimaryUserName) ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    public SynchronizedObservableCollection<string> SecondaryUserNames
    {
      get
      {
        return _secondaryUserNames;
      }
      set
      {
        SetProperty(ref _secondaryUserNames, value, nameof(SecondaryUserNames));
      }
    }

    /// <summary>
    /// Write-only and kept in Session rather than here; if Session is null the assignment throws a
    /// NullReferenceException.
    /// </summary>
    public string UserToRemove
    {
      set
      {
        Session.UserToRemove = value;
      }
    }

    public int SelectedUserIndex
    {
      get
      {
        return _SelectedUserIndex;
      }
      set
      {
        SetProperty(ref _SelectedUserIndex, value, nameof(SelectedUserIndex));
      }
    }

    public string SystemVersion
    {
      get
      {
        return _SystemVersion;
      }
      set
      {
        SetProperty(ref _SystemVersion, value, nameof(SystemVersion));
      }
    }

    /// <summary>
    /// The derived enable flags are re-notified on every set. The simulation flag is named by a
    /// string literal, so it must match the property name exactly.
    /// </summary>
    public bool IsConnected
    {
      get
      {
        return _IsConnected;
      }
      set
      {
        SetProperty(ref _IsConnected, value, nameof(IsConnected));
        FirePropertyChanged(nameof(IsDriveEraseEnabled));
        FirePropertyChanged(nameof(IsUploadEnabled));
        FirePropertyChanged("SimulationControlsEnabled");
      }
    }

    public bool IsDecompiling { get; set; }

    /// <summary>
    /// True only while connected and while the communication setup's connection method is
    /// Simulation; it reads CommunicationSetupViewModel without a null check.
    /// </summary>
    public bool SimulationControlsEnabled
    {
      get
      {
        return IsConnected && CommunicationSetupViewModel.ConnectionMethod == ConnectionMethod.Simulation;
      }
    }

    /// <summary>
    /// Erasing is offered only when a session exists, a drive is connected and no project is open.
    /// </summary>
    public bool IsDriveEraseEnabled
    {
      get
      {
        return Session != null && IsConnected && !Session.IsProjectOpen;
      }
    }

    /// <summary>
    /// Evaluated on each read, and the read goes out to the drive, so every re-query after an
    /// IsConnected change costs a drive access.
    /// </summary>
    public bool IsUploadEnabled
    {
      get
      {
        if (Session == null || !IsConnected || Session.IsProjectOpen)
        {
          return false;
        }

        // Holds the user id and customer number read from the drive; an empty value is treated as
        // a drive with no owner.
        string userIdAndCustNo;
        try
        {
          userIdAndCustNo = DriveStateEngine.ReadUserIdAndCustNo();
        }
        catch (Exception exception)
        {
          // A failed drive read disables upload rather than letting the exception reach the
          // binding.
          EventLog.LogError("Failed read user id and customer number from drive. Exception: {0}", exception);
          return false;
        }

        // A pro session user may upload when the drive has no owner, the owner is this primary
        // user or one of the secondary users, or the owner is not a pro user. For example, pro
        // user A facing a drive owned by pro user B, who is not in A's secondary list, gets false.
        if (StaticMethods.IsProUser(Session.UserInfo?.PrimaryUser))
        {
          return string.IsNullOrEmpty(userIdAndCustNo) ||
                 userIdAndCustNo == Session.UserInfo.PrimaryUser ||
                 Session.UserInfo.SecondaryUsers.Contains(userIdAndCustNo) ||
                 !StaticMethods.IsProUser(userIdAndCustNo);
        }

        // A session user who is not pro is never allowed to upload.
        return false;
      }
    }

    /// <summary>
    /// Pan and text insertion are mutually exclusive. Enabling one selects its ActiveTool and
    /// switches the other off, and disabling one falls back to Default only when the other is also
    /// off.
    /// </summary>
    public bool IsPanEnabled
    {
      get
      {
        return _IsPanEnabled;
      }
      set
      {
        // The field is stored before the other flag is cleared. When IsInsertTextEnabled is then
        // set to false, its setter already sees IsPanEnabled as true and leaves ActiveTool at Pan
        // instead of resetting it to Default.
        SetProperty(ref _IsPanEnabled, value, nameof(IsPanEnabled));

        if (value)
        {
          ActiveTool = ActiveTool.Pan;
          IsInsertTextEnabled = false;
          return;
        }

        if (!IsInsertTextEnabled)
        {
          ActiveTool = ActiveTool.Default;
        }
      }
    }

    public bool IsInsertTextEnabled
    {
      get
      {
        return _IsInsertTextEnabled;
      }
      set
      {
        // The field is stored first for the same reason as in IsPanEnabled, so clearing pan below
        // does not reset ActiveTool from Text.
        SetProperty(ref _IsInsertTextEnabled, value, nameof(IsInsertTextEnabled));

        if (value)
        {
          ActiveTool = ActiveTool.Text;
          IsPanEnabled = false;
          return;
        }

        if (!IsPanEnabled)
        {
          ActiveTool = ActiveTool.Default;
        }
      }
    }

    public bool IsCurrentPageSubroutine
    {
      get
      {
        return _IsCurrentPageSubroutine;
      }
      set
      {
        SetProperty(ref _IsCurrentPageSubroutine, value, nameof(IsCurrentPageSubroutine));
      }
    }

    public bool IsProjectActive
    {
      get
      {
        return _IsProjectActive;
      }
      set
      {
        SetProperty(ref _IsProjectActive, value, nameof(IsProjectActive));
      }
    }

    public bool IsNewProject { get; set; }

    public ActiveTool ActiveTool
    {
      get
      {
        return _ActiveTool;
      }
      set
      {
        SetProperty(ref _ActiveTool, value, nameof(ActiveTool));
      }
    }

    public BlockDiagram ActiveBlockDiagram
    {
      get
      {
        return _ActiveBlockDiagram;
      }
      set
      {
        SetProperty(ref _ActiveBlockDiagram, value, nameof(ActiveBlockDiagram));
      }
    }

    public PageCollection Pages
    {
      get
      {
        return _Pages;
      }
      set
      {
        SetProperty(ref _Pages, value, nameof(Pages));
      }
    }

    public SynchronizedObservableCollection<SubroutinePage> SubroutinePages
    {
      get
      {
        return _SubroutinePages;
      }
      set
      {
        SetProperty(ref _SubroutinePages, value, nameof(SubroutinePages));
      }
    }

    /// <summary>
    /// Besides storing the page, the setter derives both page flags and raises ActivePageChanged,
    /// even when the value is unchanged.
    /// </summary>
    public PageBase ActivePage
    {
      get
      {
        return _ActivePage;
      }
      set
      {
        SetProperty(ref _ActivePage, value, nameof(ActivePage));

        IsCurrentPageSubroutine = value is SubroutinePage;
        // A page counts as an active project only when it is non-null and Session reports an open
        // project; a null Session gives false.
        IsProjectActive = value != null && Session?.IsProjectOpen == true;

        ActivePageChanged?.Invoke(this, null);
      }
    }

    /// <summary>
    /// The field is assigned directly, without a change notification, so bindings are not told the
    /// tab changed.
    /// </summary>
    public object SelectedTab
    {
      get
      {
        return _selectedTab;
      }
      set
      {
        _selectedTab = value;
        // Clearing SearchText queues its own asynchronous refresh. A tab switch therefore
        // refreshes the view twice: once synchronously below and once later from the queue.
        SearchText = "";
        // Note the use of the Dispatcher here to trigger the re-filtering on the UI thread
        // see: http://tinyurl.com/nuqtkwj
        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
          // Unlike the SearchText refresh, a failure here is logged and rethrown, and it reaches
          // the caller of the setter through Dispatcher.Invoke.
          try
          {
            TemplateBlocksView?.Refresh();
          }
          catch (Exception exception)
          {
            EventLog.LogError("Failed to refresh template block view. Exception: {0}", exception);
            throw;
          }
        });
      }
    }


    public SynchronizedObservableCollection<IBlockTab> BlockTabs
    {
      get { return _BlockTabs; }
      set { SetProperty(ref _BlockTabs, value, nameof(BlockTabs)); }
    }

    public SynchronizedObservableCollection<IBlockSubTab> BlockSubTabs
    {
      get { return _BlockSubTabs; }
      set { SetProperty(ref _BlockSubTabs, value, nameof(BlockSubTabs)); }
    }

    public SynchronizedObservableCollection<TemplateBlock> TemplateBlocks
    {
      get
      {
        return _TemplateBlocks;
      }
      set
      {
        SetProperty(ref _TemplateBlocks, value, nameof(TemplateBlocks));
      }
    }

    /// <summary>
    /// BeginInvoke only queues the refresh, so the setter returns before the filter runs, and a
    /// refresh failure is logged without being rethrown.
    /// </summary>
    public string SearchText
    {
      get
      {
        return _SearchText;
      }
      set
      {
        SetProperty(ref _SearchText, value, nameof(SearchText));

        // Note the use of the Dispatcher here to trigger the re-filtering on the UI thread
        // see: http://tinyurl.com/nuqtkwj
        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
        {
          try
          {
            TemplateBlocksView?.Refresh();
          }
          catch (Exception ex)
          {
            EventLog.LogError("Failed to refresh template blocks view:", ex);
          }
        }));
      }
    }

    /// <summary>
    /// Only this class can replace the view; bindings that filter the template blocks read it
    /// through this property.
    /// </summary>
    public ICollectionView TemplateBlocksView
    {
      get { return _TemplateBlocksView; }
      private set { SetProperty(ref _TemplateBlocksView, value, nameof(TemplateBlocksView)); }
    }

    /// <summary>
    /// Backed directly by application settings and written to disk on every set, so the choice
    /// survives restarts.
    /// </summary>
    public bool BlockPropertiesExpanded
    {
      get
      {
        return Properties.Settings.Default.BlockPropertiesExpanded;
      }
      set
      {
        Properties.Settings.Default.BlockPropertiesExpanded = value;
        Properties.Settings.Default.Save();
        FirePropertyChanged(nameof(BlockPropertiesExpanded));
      }
    }

    /// <summary>
    /// The height is persisted only while the console is expanded and the height is non-zero.
    /// Collapsing to zero therefore never overwrites the remembered height.
    /// </summary>
    public GridLength ConsoleHeight
    {
      get
      {
        return _ConsoleHeight;
      }
      set
      {
        SetProperty(ref _ConsoleHeight, value, nameof(ConsoleHeight));

        if (ConsoleExpanded && value != new GridLength(0))
        {
          Properties.Settings.Default.ConsoleHeight = value;
          Properties.Settings.Default.Save();
        }
      }
    }

    /// <summary>
    /// Expanding restores the saved height, raised to at least 100. For example, a saved 40 becomes
    /// 100 and is saved. Collapsing first stores the current height and then sets the height to 0.
    /// </summary>
    public bool ConsoleExpanded
    {
      get
      {
        return Properties.Settings.Default.ConsoleExpanded;
      }
      set
      {
        if (value)
        {
          if (Properties.Settings.Default.ConsoleHeight.Value < 100)
          {
            Properties.Settings.Default.ConsoleHeight = new GridLength(100);
            Properties.Settings.Default.Save();
          }

          // The expanded flag is written only after this line, so the ConsoleHeight setter still
          // sees the console as collapsed and does not save again.
          ConsoleHeight = Properties.Settings.Default.ConsoleHeight;
        }
        else
        {
          // The height is rebuilt as a pixel length from its numeric value before being stored.
          Properties.Settings.Default.ConsoleHeight = new GridLength(ConsoleHeight.Value);
          Properties.Settings.Default.Save();
          // The settings flag still reads expanded at this point, so the zero check in the
          // ConsoleHeight setter is what keeps 0 out of the saved height.
          ConsoleHeight = new GridLength(0);
        }

        Properties.Settings.Default.ConsoleExpanded = value;
        Properties.Settings.Default.Save();
        FirePropertyChanged(nameof(ConsoleExpanded));
      }
    }

    public bool HeaderExpanded
    {
      get
      {
        return Properties.Settings.Default.HeaderExpanded;
      }
      set
      {
        Properties.Settings.Default.HeaderExpanded = value;
        Properties.Settings.Default.Save();
        FirePropertyChanged(nameof(HeaderExpanded));
      }
    }

    public CompilationStatus CompilationStatus
    {
      get { return _CompilationStatus; }
      set { SetProperty(ref _CompilationStatus, value, nameof(CompilationStatus)); }
    }

    public bool MonitorActive
    {
      get
      {
        return _MonitorActive;
      }
      set
      {
        SetProperty(ref _MonitorActive, value, nameof(MonitorActive));
      }
    }

    /// <summary>
    /// Setting this to true clears MonitorActive first; setting it to false leaves MonitorActive as
    /// it was.
    /// </summary>
    public bool StopMonitorActive
    {
      get
      {
        return _StopMonitorActive;
      }
      set
      {
        if (value)
          MonitorActive = false;

        SetProperty(ref _StopMonitorActive, value, nameof(StopMonitorActive));
      }
    }

    /// <summary>
    /// Persisted like the other layout settings, so the console reopens on the last selected tab.
    /// </summary>
    public int ConsoleSelectedTabIndex
    {
      get
      {
        return Properties.Settings.Default.ConsoleSelectedTabIndex;
      }
      set
      {
        Properties.Settings.Default.ConsoleSelectedTabIndex = value;
        Properties.Settings.Default.Save();
        FirePropertyChanged(nameof(ConsoleSelectedTabIndex));
      }
    }

    public SimulationStatus SimulationStatus
    {
      get
      {
        return _SimulationStatus;
      }
      set
      {
        SetProperty(ref _SimulationStatus, value, nameof(SimulationStatus));
      }
    }

    public string OutputConsoleText
    {
      get
      {
        return _OutputConsoleText;
      }
      set
      {
        SetProperty(ref _OutputConsoleText, value, nameof(OutputConsoleText));
      }
    }

    public SynchronizedObservableCollection<SearchResult> SearchResults
    {
      get
      {
        return _SearchResults;
      }
      set
      {
        SetProperty(ref _SearchResults, value, nameof(SearchResults));
      }
    }

    public ICollectionView SearchResultsView
    {
      get
      {
        return _SearchResultsView;
      }
      set
      {
        SetProperty(ref _SearchResultsView, value, nameof(SearchResultsView));
      }
    }

    public SynchronizedObservableCollection<ErrorResult> CompilationErrors
    {
      get
      {
        return _CompilationErrors;
      }
      set
      {
        SetProperty(ref _CompilationErrors, value, nameof(CompilationErrors));
      }
    }

    public double CpuLoad
    {
      get
      {
        return _CpuLoad;
      }
      set
      {
        SetProperty(ref _CpuLoad, value, nameof(CpuLoad));
      }
    }

    /// <summary>
    /// Returns a fraction, not a percent: connection parameters divided by the smaller of the
    /// drive's limit and the allowed limit. For example, 30 parameters, a drive limit of 200 and an
    /// allowed limit of 150 give 30 / 150 = 0.2.
    /// </summary>
    public decimal MemoryUsage
    {
      get
      {
        decimal noOfConnectionParameters = DriveStateEngine?.GetNoOfConnectionParameters() ?? 0;
        decimal maxSupportedConnections = DriveStateEngine?.GetMaxSupportedConnections() ?? -1;

        // With no drive state engine the limit falls back to -1, and the usage reads 0 instead of
        // dividing; so it does while no connections are allowed (no logged-in user).
        if (maxSupportedConnections <= 0 || MaxAllowedConnections <= 0)
        {
          return 0;
        }

        return noOfConnectionParameters / Math.Min(maxSupportedConnections, MaxAllowedConnections);
      }
    }

    /// <summary>
    /// Changing either tier limit re-notifies MaxAllowedConnections, which picks between the two.
    /// </summary>
    public int MaxStandardConnections
    {
      get
      {
        return _MaxStandardConnections;
      }
      set
      {
        SetProperty(ref _MaxStandardConnections, value, nameof(MaxStandardConnections));
        FirePropertyChanged(nameof(MaxAllowedConnections));
      }
    }

    public int MaxProConnections
    {
      get
      {
        return _MaxProConnections;
      }
      set
      {
        SetProperty(ref _MaxProConnections, value, nameof(MaxProConnections));
        FirePropertyChanged(nameof(MaxAllowedConnections));
      }
    }

    public int NumConnections
    {
      get
      {
        return _NumConnections;
      }
      set
      {
        SetProperty(ref _NumConnections, value, nameof(NumConnections));
      }
    }

    /// <summary>
    /// Counts the links across every page's graph source, giving 0 when Pages is null. The count
    /// comes from the diagrams, whereas MemoryUsage reads its count from the drive.
    /// </summary>
    private void UpdateConnectionCount()
    {
      NumConnections = Pages?.Select(p => p.GraphSource)
                            .SelectMany(p => p.Links)
                            .Count() ?? 0;
    }

    /// <summary>
    /// Falls back to 1 whenever the session, project info or properties are missing.
    /// </summary>
    public int SelectedScanTime
    {
      get
      {
        return Session?.ProjectInfo?.Properties?.ScanTime ?? 1;
      }
    }

    /// <summary>
    /// Returns 0 without user info. Otherwise it uses the project's UserID or, if that is absent,
    /// the session's primary user to pick the pro or standard limit, and then caps it by the
    /// scan-time-based limit when the project has one.
    /// </summary>
    public int MaxAllowedConnections
    {
      get
      {
        if (Session?.UserInfo == null)
        {
          return 0;
        }

        int? scanTimeBasedNumberOfConnections = Session?.ProjectInfo?.Properties?.ScanTimeBasedNumberOfConnections;
        string loggedInUser = Session.ProjectInfo?.Properties?.UserID ?? Session.UserInfo.PrimaryUser;

        // For example, a pro user with MaxProConnections 500 and a scan-time limit of 300 gets
        // 300, and a standard user with MaxStandardConnections 100 and no scan-time limit gets
        // 100.
        int max = StaticMethods.IsProUser(loggedInUser) ? MaxProConnections : MaxStandardConnections;
        if (scanTimeBasedNumberOfConnections != null)
        {
          return Math.Min(scanTimeBasedNumberOfConnections.Value, max);
        }

        return max;
      }
    }

    /// <summary>
    /// Falls back to USBHid when the communication setup view model has not been imported.
    /// </summary>
    public ConnectionMethod ConnectionMethod => CommunicationSetupViewModel?.ConnectionMethod ?? ConnectionMethod.USBHid;

    /// <summary>
    /// These two visibilities are exposed as strings rather than Visibility values, so bound values
    /// must be strings that the binding can convert.
    /// </summary>
    public string ProgrammingVisibility
    {
      get
      {
        return _ProgrammingVisibility;
      }
      set
      {
        SetProperty(ref _ProgrammingVisibility, value, nameof(ProgrammingVisibility));
      }
    }

    public string DwezSettingsVisibility
    {
      get
      {
        return _DwezSettingsVisibility;
      }
      set
      {
        SetProperty(ref _DwezSettingsVisibility, value, nameof(DwezSettingsVisibility));
      }
    }

    public bool IsSnapToItemsEnabled
    {
      get
      {
        return _IsSnapToItemsEnabled;
      }
      set
      {
        SetProperty(ref _IsSnapToItemsEnabled, value, nameof(IsSnapToItemsEnabled));
      }
    }

    /// <summary>
    /// An empty value resets the directory to the Personal folder combined with the localized
    /// application name. Any other value is validated and stored in both ProjectDirectory and
    /// LastUsedDirectory. This setter never calls Save on the settings.
    /// </summary>
    public string DefaultDirectory
    {
      get
      {
        return _DefaultDirectory;
      }
      set
      {
        try
        {
          if (string.IsNullOrEmpty(value))
          {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Properties.Settings.Default.ProjectDirectory = Path.Combine(path, CultureManager.GetLocalizedString("ApplicationName"));
            SetProperty(ref _DefaultDirectory, Properties.Settings.Default.ProjectDirectory, nameof(DefaultDirectory));
          }
          else
          {
            // If the path is not valid, this will throw an exception
            Path.GetFullPath(value);

            SetProperty(ref _DefaultDirectory, value, nameof(DefaultDirectory));

            Properties.Settings.Default.ProjectDirectory = value;
            Properties.Settings.Default.LastUsedDirectory = value;
          }
        }
        catch (Exception exception)
        {
          // On failure the setter reassigns the current value through itself; if the current value
          // is empty, that call takes the default-folder branch.
          EventLog.LogError("Failed to save project to file. Exception: {0}", exception);
          DefaultDirectory = _DefaultDirectory;
        }
      }
    }

    public ContextMenu PageSelectionMenu
    {
      get
      {
        return _PageSelectionMenu;
      }
      set
      {
        SetProperty(ref _PageSelectionMenu, value, nameof(PageSelectionMenu));
      }
    }

    public uint UserStepCount
    {
      get
      {
        return _UserStepCount;
      }
      set
      {
        SetProperty(ref _UserStepCount, value, nameof(UserStepCount));
      }
    }

    #endregion Properties

    #region Commands

    /// <summary>
    /// Command properties have private setters, so only this class assigns them, and a binding sees
    /// null until one is assigned.
    /// </summary>
    public ICommand BrowseForDirectoryCommand { get; private set; }

    public ICommand ClearSearchCommand { get; private set; }

    public ICommand NewProjectCommand { get; private set; }

    public ICommand OpenProjectPropertiesCommand { get; private set; }

    public ICommand OpenProjectCommand { get; private set; }

    public ICommand CloseProjectCommand { get; private set; }

    public ICommand ConnectionSettingsCommand { get; private set; }

    public ICommand DistributeHorizontallyCommand { get; private set; }

    public ICommand DistributeVerticallyCommand { get; private set; }

    public ICommand AddPageCommand { get; private set; }

    public ICommand AddSubroutineCommand { get; private set; }

    public ICommand ChangePageCommand { get; private set; }

    public ICommand DeletePageCommand { get; private set; }

    public ICommand RenamePageCommand { get; private set; }

    public ICommand ToggleBlockPropertiesCommand { get; private set; }

    public ICommand TogglePanCommand { get; private set; }

    public ICommand ToggleTextCommand { get; private set; }

    public ICommand OpenSearchPopupCommand { get; private set; }

    public ICommand OpenExportPopupCommand { get; private set; }

    public ICommand OpenExcelExportPopupCommand { get; private set; }

    public ICommand OpenSaveSubroutinePopupCommand { get; private set; }

    public ICommand OpenImportSubroutinePopupCommand { get; private set; }

    public ICommand OpenUploadPopupCommand { get; private set; }

    public ICommand ToggleConsoleCommand { get; private set; }

    public ICommand ToggleHeaderCommand { get; private set; }

    public ICommand NavigableResultClickedCommand { get; private set; }

    public ICommand ConnectToDriveCommand { get; private set; }

    public ICommand ReverifyConnectionToDriveCommand { get; private set; }

    public ICommand DisconnectFromDriveCommand { get; private set; }

    public ICommand CompileCommand { get; private set; }

    public ICommand DownloadCommand { get; private set; }

    public ICommand DownloadProgramOnlyOverwriteCommand { get; private set; }

    public ICommand DownloadRelatedParametersCommand { get; private set; }

    public ICommand DownloadProgramOverwriteCommand { get; private set; }

    public ICommand DownloadAndMonitorCommand { get; private set; }

    public ICommand DownloadRelatedParametersOverwriteCommand { get; private set; }

    public ICommand DownloadRelatedParametersUploadCommand { get; private set; }

    /// <summary>
    /// Unlike the other commands, this one has a public setter, so code outside the class can
    /// replace it.
    /// </summary>
    public ICommand UploadParametersCommand { get; set; }

    public ICommand EraseDriveProgramConfirmCommand { get; private set; }

    public ICommand EraseAndResetDriveProgramConfirmCommand { get; private set; }

    public ICommand SimulationStartCommand { get; private set; }

    public ICommand SimulationStopCommand { get; private set; }

    public ICommand SimulationStepCommand { get; private set; }

    public ICommand SimulationResetCommand { get; private set; }

    public ICommand EraseDriveProgramCommand { get; private set; }

    public ICommand EraseAndResetDriveProgramCommand { get; private set; }

    public ICommand WriteParameterValueCommand { get; private set; }

    public ICommand EnterMonitoringModeCommand { get; private set; }

    public ICommand ForceEnterMonitoringModeCommand { get; private set; }

    public ICommand ExitMonitoringModeCommand { get; private set; }

    public ICommand ZoomInCommand { get; private set; }

    public ICommand ZoomOutCommand { get; private set; }

    public ICommand SetParameterValueCommand { get; private set; }

    public ICommand ShowProgrammingDisplayCommand { get; private set; }

    public ICommand ShowDwezSettingsDisplayCommand { get; private set; }

    public ICommand AddNewUserCommand { get; private set; }

    public ICommand RemoveUserCommand { get; private set; }

    public ICommand OpenHelpCommand { get; private set; }

    public ICommand DeleteSelectionCommand { get; private set; }

    public ICommand GoToPageCommand { get; private set; }

    public ICommand LoadProjectCommand { get; private set; }

    public ICommand ToggleSnapToItemsCommand { get; private set; }

    public ICommand AboutDwezCommand { get; private set; }

    public ICommand EnterSimulatedValue { get; private set; }

    public ICommand EnterRelatedParameterValue { get; private set; }

    public ICommand CheckForUpdatesCommand { get; private set; }

    #endregion Commands

    #endregion PUBLIC

    #region PRIVATE

    #region Fields

    private IBlockTab subroutineTab; // pointer to the 'subroutines' tab
    private List<SubroutinePortInfo> availableSubroutines;
    /// <summary>
    /// Maps string keys to template blocks; like the field above it, it has no property, so
    /// bindings never see changes to it.
    /// </summary>
    private Dictionary<string, TemplateBlock> analogOutputLinkages;
    private bool _AutoUpdateInProgress;
    private double _AutoUpdatePercent;
    private string _DownloadSpeed;
    private string _primaryUserName;
    private SynchronizedObservableCollection<string> _secondaryUserNames;
    private string _SystemVersion;
    private bool _IsConnected;
    private bool _IsPanEnabled;
    private bool _IsInsertTextEnabled;
    private bool _IsCurrentPageSubroutine;
    private bool _IsProjectActive;
    private ActiveTool _ActiveTool;
    private BlockDiagram _ActiveBlockDiagram;
    private PageCollection _Pages;
    private SynchronizedObservableCollection<SubroutinePage> _SubroutinePages;
    private PageBase _ActivePage;
    private object _selectedTab;
    private SynchronizedObservableCollection<IBlockTab> _BlockTabs;
    private SynchronizedObservableCollection<IBlockSubTab> _BlockSubTabs;
    private SynchronizedObservableCollection<TemplateBlock> _TemplateBlocks;
    private string _SearchText;
    private ICollectionView _TemplateBlocksView;
    private GridLength _ConsoleHeight;
    private CompilationStatus _CompilationStatus;
    private bool _MonitorActive;
    private bool _StopMonitorActive;
    private string _OutputConsoleText;
    private SynchronizedObservableCollection<SearchResult> _SearchResults;
    private ICollectionView _SearchResultsView;
    private double _CpuLoad;
    private int _MaxStandardConnections;
    private int _MaxProConnections;
    private int _NumConnections;
    private string _DefaultDirectory;
    private ContextMenu _PageSelectionMenu;
    /// <summary>
    /// These three are plain fields without notification, so changing them does not update any
    /// binding.
    /// </summary>
    private string ProjectToOpen;
    private bool SimulationResetInvoked;
    private bool _IsLoadingProject;

    #endregion Fields

    #endregion PRIVATE
  }
}
