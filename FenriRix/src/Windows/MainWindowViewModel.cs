/*
 * Acts as the main window's view model. It holds one active popup slot and a busy overlay, and it
 * turns events from the programming screen, the popup view models and the drive, communication and
 * update engines into popup changes and shutdown steps. Initialize must run after MEF composition
 * has filled the imported members: it restores window bounds, subscribes handlers, loads database
 * lists and usage data, and starts an update check in the background. Popups are swapped through
 * ChangePopup and ChangeNotificationPopup, which deinitialize the previous popup before
 * initializing the next. The close button, the window's Closing event and installing an update
 * each await TryCloseProject and call CloseApplication only when it returns true.
 */
using FenriRix.Base.Data;
using FenriRix.Base.UIHelperClasses;
using FenriRix.Core;
using FenriRix.Models;
using FenriRix.Popups;
using FenriRix.Properties;
using FenriRix.Screens;
using FenriRix.UIHelperClasses;
using FenriRix.Utilities;
using RenvarelLib.Wpf.Commands;
using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Timers;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using FenriRix.Base;
using System.Diagnostics;
using System.Reflection;
using FenriRix.Base.Enums;

namespace FenriRix.Windows
{
	/// <summary>
	/// MEF exports this class and fills the [Import] members below; those members stay null until
	/// composition completes.
	/// </summary>
	[Export]
	public class MainWindowViewModel : BaseViewModel
	{
		private DateTime _LastChangeTime = DateTime.Now;
		/// <summary>
		/// Set by Initialize; the key, closing and drag handlers read it and assume it is already
		/// assigned.
		/// </summary>
		public Window MainWindow;

		/// <summary>
		/// Window bounds as last read from Settings; on close the window's own bounds are written
		/// back when it is not maximized.
		/// </summary>
		private double Top, Left, Height, Width;
		private bool IsMaximized;
		private ScreenViewModel _ActiveScreen;
		private PopupViewModel _ActivePopup;
		private double _DownloadProgress;
		private double _UploadProgress;

		private bool _HasUnsavedChanges;
        private BusyPopupType _BusyPopupType;

		/// <summary>
		/// Starts with the same text that BuildBusyPopup gives the Loading and default types.
		/// </summary>
		private string _BusyPopupHeader = CultureManager.GetLocalizedString("Busy_Loading");
		private string _BusyPopupBody = "";
		private string _TitleBarButton = "";

		

		public MainWindowViewModel()
		{
			// Subscribes to whatever window the application has as MainWindow at construction, so
			// the view model has to be created after that window is assigned; the handler then
			// works through the MainWindow field that Initialize sets.
			Application.Current.MainWindow.Closing += MainWindow_Closing;			
		}

		public ScreenViewModel ActiveScreen
		{
			get => _ActiveScreen;
			protected set => SetProperty(ref _ActiveScreen, value);
		}

		public PopupViewModel ActivePopup
		{
			get => _ActivePopup;
			set
			{
				// IsPopupActive is derived from ActivePopup, so its change notification is raised
				// here as well.
				SetProperty(ref _ActivePopup, value);
				FirePropertyChanged(nameof(IsPopupActive));
			}
		}

		public double DownloadProgress
		{
			get => _DownloadProgress;
			set
			{
				// DownloadProgressPercent is computed from this value and raises no change of its
				// own, so it is notified here.
				SetProperty(ref _DownloadProgress, value);
				FirePropertyChanged(nameof(DownloadProgressPercent));
			}
		}

		public double UploadProgress
		{
			get => _UploadProgress;
			set
			{
				SetProperty(ref _UploadProgress, value);
				FirePropertyChanged(nameof(UploadProgressPercent));
			}
		}

		/// <summary>
		/// Divides the raw value by 100 and rounds to two decimals. For example, a DownloadProgress
		/// of 45.678 becomes 0.45678 and then 0.46.
		/// </summary>
		public decimal DownloadProgressPercent { get => Math.Round((decimal)(DownloadProgress / 100), 2); }

		public decimal UploadProgressPercent { get => Math.Round((decimal)(UploadProgress / 100), 2); }

		public bool HasUnsavedChanges
		{
			get => _HasUnsavedChanges;
			set => SetProperty(ref _HasUnsavedChanges, value);
		}

		/// <summary>
		/// A popup counts as active only while the session is not busy. A null Session makes
		/// Session?.IsBusy null, which is not true, so a null session counts as not busy.
		/// </summary>
		public bool IsPopupActive { get => ActivePopup != null && (Session?.IsBusy != true); }

		public string BusyPopupHeader
		{
			get => _BusyPopupHeader;
			set => SetProperty(ref _BusyPopupHeader, value);
		}

		public string BusyPopupBody
		{
			get => _BusyPopupBody;
			set => SetProperty(ref _BusyPopupBody, value);
		}

		public string TitleBarButton
		{
			get => _TitleBarButton;
			set => SetProperty(ref _TitleBarButton, value);
		}

		public BusyPopupType BusyPopupType
		{
			get => _BusyPopupType;
			set
			{
				SetProperty(ref _BusyPopupType, value);
				// Sets the header and body text for the new type before the type-dependent flags
				// below are notified.
				BuildBusyPopup(value);

				FirePropertyChanged(nameof(IsDownloadPopup));
				FirePropertyChanged(nameof(IsUploadPopup));
			}
		}

		public bool IsDownloadPopup
		{
			get => BusyPopupType == BusyPopupType.Download;
		}

		public bool IsUploadPopup
		{
			get => BusyPopupType == BusyPopupType.Upload;
		}

		#region Commands

		public ICommand ShowDwezSettingsDisplayCommand { get; set; }

		public ICommand ShowHelpDisplayCommand { get; set; }

		public ICommand CloseCommand { get; set; }

        #endregion


        /// <summary>
        /// These engines are imported through MEF and are subscribed to in Initialize and
        /// unsubscribed in Deinitialize.
        /// </summary>
        [Import]
        private IDatabaseEngine DatabaseEngine { get; set; }

        [Import]
        private IDriveStateEngine DriveStateEngine { get; set; }

        [Import]
        private ICommunicationEngine CommunicationEngine { get; set; }

        [Import]
		private IUpdateEngine UpdateEngine { get; set; }

		#region Screens

		[Import]
		protected ProgrammingViewModel ProgrammingViewModel { get; private set; }		
		
		#endregion Screens

		#region Popups

		[Import]
		protected NewProjectViewModel NewProjectViewModel { get; private set; }

		[Import]
		protected ProjectPropertiesViewModel ProjectPropertiesViewModel { get; private set; }

		[Import]
		protected CommunicationSetupViewModel CommunicationSetupViewModel { get; private set; }

		[Import]
		protected SearchViewModel SearchViewModel { get; private set; }

		[Import]
		protected NotificationPopupViewModel NotificationPopupViewModel { get; private set; }

		[Import]
		protected AddRemoveUserViewModel AddRemoveUserViewModel { get; private set; }

		[Import]
		protected RenameViewModel RenameViewModel { get; private set; }

		[Import]
		protected ExportPopupViewModel ExportViewModel { get; private set; }

		[Import]
		protected ExcelExportPopupViewModel ExcelExportViewModel { get; private set; }

		[Import]
		protected ImportExportSubroutineViewModel ImportExportSubroutineViewModel { get; private set; }

		[Import]
		protected AboutDwezViewModel AboutDwezViewModel { get; private set; }

		[Import]
		protected AutomaticUpdateViewModel AutomaticUpdateViewModel { get; private set; }

		[Import]
		private UploadViewModel UploadViewModel { get; set; }

        #endregion Popups

        public event EventHandler<string> RecievedFileToOpen;

		public void RecieveFile(object sender, string filename)
		{
			// Re-raises the file name with this view model as sender and does nothing when no
			// handler is attached.
			RecievedFileToOpen?.Invoke(this, filename);
		}

		public async Task Initialize(Window mainWindow)
		{
			MainWindow = mainWindow;

			double ScreenWidth = SystemParameters.VirtualScreenWidth;
			double ScreenHeight = SystemParameters.VirtualScreenHeight;

			// Resets the stored bounds when the saved window would lie completely outside the
			// virtual screen. For example, with VirtualScreenLeft 0 and Width 1366, a Left of
			// -1400 satisfies -1400 <= -1366. A Left at or beyond VirtualScreenLeft plus the
			// screen width also triggers the reset.
			if ((Settings.Default.Left <= SystemParameters.VirtualScreenLeft - Settings.Default.Width) ||
				(Settings.Default.Top <= SystemParameters.VirtualScreenTop - Settings.Default.Height) ||
				(SystemParameters.VirtualScreenLeft + ScreenWidth <= Settings.Default.Left) ||
				(SystemParameters.VirtualScreenTop + ScreenHeight <= Settings.Default.Top))
			{
				Settings.Default.Top = SystemParameters.VirtualScreenTop;
				Settings.Default.Left = SystemParameters.VirtualScreenLeft;
				// The fallback is a 1366 by 768 window at the virtual screen's origin, and it is
				// saved at once so the next start reads valid values.
				Settings.Default.Width = 1366;
				Settings.Default.Height = 768;
				Settings.Default.Save();
			}

			Top = Settings.Default.Top;
			Left = Settings.Default.Left;
			Height = Settings.Default.Height;
			Width = Settings.Default.Width;
			MainWindow.Activate();

			// The screen is initialized before it becomes ActiveScreen, so anything bound to
			// ActiveScreen sees a ready view model.
			ProgrammingViewModel.Initialize();
			ActiveScreen = ProgrammingViewModel;

			// Update handlers
			MainWindow.KeyDown += MainWindow_KeyDown;

			// New Project Popover
			ProgrammingViewModel.OpenNewProjectPopup += ProgrammingViewModel_OpenNewProjectPopup;
			ProgrammingViewModel.OpenProjectPropertiesPopup += ProgrammingViewModel_OpenProjectPropertiesPopup;
			NewProjectViewModel.ProjectInfoCreated += NewProjectViewModel_ProjectInfoCreated;
			NewProjectViewModel.PopupCloseRequested += PopupViewModel_PopupCloseRequested;
			ProjectPropertiesViewModel.ProjectPropertiesSaved += ProjectPropertiesViewModel_ProjectPropertiesSaved;
			ProjectPropertiesViewModel.PopupCloseRequested += PopupViewModel_PopupCloseRequested;

			// Communication Popover
			ProgrammingViewModel.OpenConnectionSettingsPopup += ProgrammingViewModel_OpenConnectionSettingsPopup;
			ProgrammingViewModel.OpenSearchPopupRequested += ProgrammingViewModel_OpenSearchPopup;
			CommunicationSetupViewModel.PopupCloseRequested += PopupViewModel_PopupCloseRequested;
			SearchViewModel.PopupCloseRequested += PopupViewModel_PopupCloseRequested;

			// Set up notification popups
			DriveStateEngine.NotificationPopupEvent += ProgrammingViewModel_ShowNotificationPopup;
			DriveStateEngine.CustomNotificationPopupEvent += ProgrammingViewModel_ShowNotificationPopup;
			CommunicationEngine.NotificationPopupEvent += ProgrammingViewModel_ShowNotificationPopup;
			CommunicationEngine.GenericCommErrorNotificationPopupEvent += ProgrammingViewModel_ShowGenericCommErrorNotificationPopup;
			NotificationPopupViewModel.PopupCloseRequested += PopupViewModel_PopupCloseRequested;
			AutomaticUpdateViewModel.PopupCloseRequested += PopupViewModel_PopupCloseRequested;
			AutomaticUpdateViewModel.CloseAndInstallUpdate += AutomaticUpdateViewModel_CloseAndInstallUpdate;
			UpdateEngine.DownloadComplete += UpdateEngine_DownloadComplete;
			ProgrammingViewModel.CheckForUpdatesRequest += RunAutomaticUpdate;

			// Add/Remove User Popover
			ProgrammingViewModel.OpenRemoveUserPopup += ProgrammingViewModel_OpenRemoveUsersPopup;
			ProgrammingViewModel.OpenAddNewUserPopup += ProgrammingViewModel_OpenAddUsersPopup;
			AddRemoveUserViewModel.PopupCloseRequested += PopupViewModel_PopupCloseRequested;
			AddRemoveUserViewModel.PopupCloseRequested += PopupViewModel_PopupCloseRequested;


			// Rename Popup
			ProgrammingViewModel.RenamePopup += ProgrammingViewModel_ShowRenamePopup;
			RenameViewModel.PopupCloseRequested += PopupViewModel_PopupCloseRequested;


			//--------------------------------------------------------------------
			// Set up Commands
			ShowDwezSettingsDisplayCommand = new RelayCommand(a => ShowDwezSetting());
			ShowHelpDisplayCommand = new RelayCommand(a => ShowHelp());
			CloseCommand = new RelayCommand(a => CloseProjectAndWindow());
			// The window binds these before Initialize runs.
			FirePropertyChanged(nameof(ShowDwezSettingsDisplayCommand));
			FirePropertyChanged(nameof(ShowHelpDisplayCommand));
			FirePropertyChanged(nameof(CloseCommand));

			// Export Popup
			ProgrammingViewModel.OpenExportPopup += ProgrammingViewModelOpenExportPopup;
			ProgrammingViewModel.SubroutinePopup += ProgrammingViewModelOpenSubroutinePopup;
			ExportViewModel.PopupCloseRequested += PopupViewModel_PopupCloseRequested;
			ImportExportSubroutineViewModel.PopupCloseRequested += PopupViewModel_PopupCloseRequested;

			// Excel Export Popup
			ProgrammingViewModel.OpenExcelExportPopup += ProgrammingViewModelOpenExcelExportPopup;
			ProgrammingViewModel.SubroutinePopup += ProgrammingViewModelOpenSubroutinePopup;
			ExcelExportViewModel.PopupCloseRequested += PopupViewModel_PopupCloseRequested;
			ExcelExportViewModel.ExcelExportFiles += ExcelExportViewModel_Export;

			// About Popup
			ProgrammingViewModel.OpenAboutDwezPopup += ProgrammingViewModel_OpenAboutDwezPopup;
			AboutDwezViewModel.PopupCloseRequested += PopupViewModel_PopupCloseRequested;

			// Upload Popup
			ProgrammingViewModel.OpenUploadPopup += ProgrammingViewModel_OpenUploadPopup;
			UploadViewModel.UploadInitiated += UploadViewModel_UploadInitiated;
			UploadViewModel.PopupCloseRequested += PopupViewModel_PopupCloseRequested;

			//--------------------------------------------------------------------

			// Initialize the DatabaseEngine, we need to know what databases/platforms exist even without a project.
			string driveModelsPath = Directories.GetAppDriveModelsDirectoryPath();
			// The database list is stored first because GetAvailablePlatforms takes it as input to
			// build a map from database name to platforms.
			Session.DatabaseNames = DatabaseEngine.GetAvailableDatabases(driveModelsPath).ToList();
			Session.PlatformCollection = DatabaseEngine.GetAvailablePlatforms(Session.DatabaseNames, Directories.GetAppDriveModelsDirectoryPath());
			if (Session.DatabaseNames.Any())
			{
				string databaseName = Session.DatabaseNames.First();
				// Uses the first database and its highest platform by numeric value. For example,
				// platforms "3", "12" and "7" order as 12, 7, 3, so "12" is passed. If the
				// database has no entry in the map, null is passed. A platform name that is not an
				// integer makes Convert.ToInt32 throw. The engine is deinitialized straight after
				// this call.
				DatabaseEngine.Initialize(driveModelsPath, databaseName, Session.PlatformCollection.TryGetValue(databaseName, out var platforms) ? platforms?.OrderByDescending(s => Convert.ToInt32(s)).FirstOrDefault() : null);
				DatabaseEngine.Deinitialize();
			}

			// Usage data has to be in Session before the update check below, because
			// CheckForUpdate sends Session.UsageData.
			InitializeUsageData();

			if (Properties.Settings.Default.UpdateFileCleared) 
			{
				// The flag is cleared and saved before the popup is shown, so the
				// UpdateInstallerCleared notice appears once per time the flag is set.
				Properties.Settings.Default.UpdateFileCleared = false; // Force setting to save change
				Properties.Settings.Default.Save();

				// Show update popup, don't await
				WaitForNotificationPopup(NotificationPopupType.UpdateInstallerCleared);
			}

			UpdateEngine.Initialize(Properties.Settings.Default.WebServerAddress);
			// Set before the check. CheckForUpdate passes it to GetUpdateMetadata and then sets it
			// back to false, so only this first check carries it.
			Session.SupressStartupNotifications = true;
			// Called without a sender, so showPopup is false and the check runs only when
			// IsAutomaticUpdateEnabled is set.
			RunAutomaticUpdate(); // Don't await
		}
		
		public override void Deinitialize()
		{
			MainWindow.KeyDown -= MainWindow_KeyDown;

			// New Project Popover
			ProgrammingViewModel.OpenNewProjectPopup -= ProgrammingViewModel_OpenNewProjectPopup;
			ProgrammingViewModel.OpenProjectPropertiesPopup -= ProgrammingViewModel_OpenProjectPropertiesPopup;
			NewProjectViewModel.ProjectInfoCreated -= NewProjectViewModel_ProjectInfoCreated;
			NewProjectViewModel.PopupCloseRequested -= PopupViewModel_PopupCloseRequested;
			ProjectPropertiesViewModel.ProjectPropertiesSaved -= ProjectPropertiesViewModel_ProjectPropertiesSaved;
			ProjectPropertiesViewModel.PopupCloseRequested -= PopupViewModel_PopupCloseRequested;

			// Select Communication Device Popover
			ProgrammingViewModel.OpenConnectionSettingsPopup -= ProgrammingViewModel_OpenConnectionSettingsPopup;
			ProgrammingViewModel.OpenSearchPopupRequested -= ProgrammingViewModel_OpenSearchPopup;
			CommunicationSetupViewModel.PopupCloseRequested -= PopupViewModel_PopupCloseRequested;
			SearchViewModel.PopupCloseRequested -= PopupViewModel_PopupCloseRequested;

			// Set up notification popups
			DriveStateEngine.NotificationPopupEvent -= ProgrammingViewModel_ShowNotificationPopup;
			DriveStateEngine.CustomNotificationPopupEvent -= ProgrammingViewModel_ShowNotificationPopup;
			NotificationPopupViewModel.PopupCloseRequested -= PopupViewModel_PopupCloseRequested;

			// Add/Remove User Popover
			ProgrammingViewModel.OpenRemoveUserPopup -= ProgrammingViewModel_OpenRemoveUsersPopup;
			ProgrammingViewModel.OpenAddNewUserPopup -= ProgrammingViewModel_OpenAddUsersPopup;
			AddRemoveUserViewModel.PopupCloseRequested -= PopupViewModel_PopupCloseRequested;
			AddRemoveUserViewModel.PopupCloseRequested -= PopupViewModel_PopupCloseRequested;

			// Export Popup
			ProgrammingViewModel.OpenExportPopup -= ProgrammingViewModelOpenExportPopup;
			ProgrammingViewModel.SubroutinePopup -= ProgrammingViewModelOpenSubroutinePopup;

			// Excel Export Popup
			ProgrammingViewModel.OpenExcelExportPopup -= ProgrammingViewModelOpenExcelExportPopup;
			ProgrammingViewModel.SubroutinePopup -= ProgrammingViewModelOpenSubroutinePopup;
			ExcelExportViewModel.ExcelExportFiles -= ExcelExportViewModel_Export;

			// About Popup
			ProgrammingViewModel.OpenAboutDwezPopup -= ProgrammingViewModel_OpenAboutDwezPopup;

			// Upload Popup
			ProgrammingViewModel.OpenUploadPopup -= ProgrammingViewModel_OpenUploadPopup;
			UploadViewModel.UploadInitiated -= UploadViewModel_UploadInitiated;
			UploadViewModel.PopupCloseRequested -= PopupViewModel_PopupCloseRequested;

			// Uses IsPopupActive, so the popup's Deinitialize runs only when a popup is set and
			// the session is not busy.
			if (IsPopupActive) { ActivePopup.Deinitialize(); }

			// Screen and engine teardown comes after the handlers are detached and the popup is
			// closed.
			ProgrammingViewModel.Deinitialize();
			
			DriveStateEngine.Deinitialize(true);
			CommunicationSetupViewModel.Deinitialize();
		}
		
		public void ExcelExportViewModel_Export(object sender, EventArgs e)
		{
			// ChangePopup(null) also clears the busy state and deinitializes the export popup. Its
			// file name, extension, directory and radio selection are read afterwards from the
			// same instance.
			ChangePopup(null);
			ExcelExportPopupViewModel viewModel = ExcelExportViewModel;
			SetBusy(BusyPopupType.Loading);
			ProgrammingViewModel.ProgrammingViewModel_SaveExcelFilesCommand(sender, e, viewModel.ExportFileName, viewModel.FileExtension, viewModel.Directory, viewModel.RadioButtonSelection);
			UnsetBusy();
		}

		public void RunAutomaticUpdate(object sender = null, EventArgs e = null)
		{
			// We should force a show popup if the message came from a button or check for updates menu item.
			Task.Run(async () => await RunAutomaticUpdateAsync(sender != null).ConfigureAwait(false));
		}

		public async Task RunAutomaticUpdateAsync(bool showPopup = false)
		{
			// While a check or download is already running, this brings the existing update popup
			// forward instead of starting a second check.
			if (AutomaticUpdateViewModel.CurrentState == AutomaticUpdateState.Checking ||
				AutomaticUpdateViewModel.CurrentState == AutomaticUpdateState.Downloading)
			{
				ChangePopup(AutomaticUpdateViewModel);
				return;
			}

			// Without the automatic-update setting, a check happens only when it is forced.
			if (Settings.Default.IsAutomaticUpdateEnabled || showPopup)
			{
				await CheckForUpdate(showPopup).ConfigureAwait(false);
			}
		}

		public async Task CheckForUpdate(bool showPopup = false)
		{
			AutomaticUpdateViewModel updatePopup = AutomaticUpdateViewModel;
			// Until the metadata arrives and sets the state it gives, a second check shows this one.
			updatePopup.CurrentState = AutomaticUpdateState.Checking;

			// Get Update Metadata and update popup model.
			IUpdateMetadata metadata = await UpdateEngine.GetUpdateMetadata(
				Session.UserInfo.PrimaryUser,
				Session.UsageData,
				Settings.Default.UseBetaVersion,
				Session.SelectedLanguage,
				Session.SupressStartupNotifications).ConfigureAwait(false);

			// Only the first request after startup carries the suppress flag.
			Session.SupressStartupNotifications = false;

			Session.AutomaticUpdateInformation = metadata;
			updatePopup.UpdateMetadata = metadata;

			// Treats an update that is already downloaded as worth showing. If IsUpdateReady is
			// true and the saved UpdateFileName equals metadata.FileName, the popup opens even
			// when IsUpdateAvailable is false. Null metadata gives a null FileName for the
			// comparison.
			bool hasUiAlertContent = Settings.Default.IsUpdateReady && (metadata?.FileName == Settings.Default.UpdateFileName);
			if ((showPopup || metadata?.IsUpdateAvailable == true) || hasUiAlertContent)
			{
				ChangePopup(updatePopup);
			}
		}

		public void ShowNotificationPopup(NotificationPopupType notificationPopupType)
		{
			// Shows the notification without waiting for a result; WaitForNotificationPopup is the
			// awaitable form.
			ChangeNotificationPopup(NotificationPopupViewModel, notificationPopupType);
		}

		/// <summary>
		/// Holds one pending result at a time, and each call to WaitForNotificationPopup replaces
		/// it.
		/// </summary>
		private TaskCompletionSource<MessageBoxResult> _NotificationResult;
		public async Task<MessageBoxResult> WaitForNotificationPopup(NotificationPopupType type)
		{
			_NotificationResult = new TaskCompletionSource<MessageBoxResult>();

			ChangeNotificationPopup(NotificationPopupViewModel, type);
			// The handler detaches itself on the first close, so each call is completed by exactly
			// one NotificationClosed raise.
			NotificationPopupViewModel.NotificationClosed += OnNotificationPopupExit;

			return await _NotificationResult.Task;
		}

		public void OnNotificationPopupExit(object sender, MessageBoxResult result)
		{
			// Completes the task awaited in WaitForNotificationPopup with the button the popup
			// reported.
			_NotificationResult.SetResult(result);
			NotificationPopupViewModel.NotificationClosed -= OnNotificationPopupExit;
		}

		private void MainWindow_KeyDown(object sender, KeyEventArgs e)
		{
			// Modifiers are compared for equality, so combinations such as Ctrl+Shift match
			// neither branch.
			if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
			{
				if (e.Key == Key.Escape)
				{
					// Escape closes the open popup through its own CloseCommand and also turns off
					// the screen's insert-text and pan modes.
					ActivePopup?.CloseCommand.Execute(null);
					ProgrammingViewModel.IsInsertTextEnabled = false;
					ProgrammingViewModel.IsPanEnabled = false;
				}
			}
			else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
			{
				switch (e.Key)
				{
					case Key.N:
						// New and Open work only without an open project; Close, Search and Save
						// below work only with one.
						if (Session.IsProjectOpen == false) { ProgrammingViewModel_OpenNewProjectPopup(sender, e); }
						break;
					case Key.O:
						if (Session.IsProjectOpen == false) { ProgrammingViewModel_LoadProjectCommand(sender, e); }
						break;
					case Key.W:
						if (Session.IsProjectOpen == true) { ProgrammingViewModel_CloseProjectCommand(sender, e); }
						break;
					case Key.F:
						if (Session.IsProjectOpen == true) { ProgrammingViewModel_OpenSearchPopup(); }
						break;
					case Key.S:
						if (Session.IsProjectOpen == true)
						{
							ProgrammingViewModel.SaveProject();
						}
						break;
				}
			}
		}

		private async void AutomaticUpdateViewModel_CloseAndInstallUpdate(object sender, InstallUpdateEventArgs e)
		{
			// A rejected installer is removed, the saved update settings are cleared, and the
			// popup goes to CheckFailed. Nothing is closed in this case.
			if (!e.ValidInstaller)
			{
				// Clean up bad update file
				if (File.Exists(e.InstallerFilePath))
				{
					// A failed delete is swallowed so the settings are still cleared and saved.
					try
					{
						File.Delete(e.InstallerFilePath);
					}
					catch (Exception) { }
				}

				// Clear update ready flag and path
				Settings.Default.IsUpdateReady = false;
				Settings.Default.UpdateFileName = string.Empty;
				Settings.Default.UpdateFileHash = string.Empty;
				Settings.Default.Save();

				// Show correct state
				AutomaticUpdateViewModel.CurrentState = AutomaticUpdateState.CheckFailed;

				// Show update installer cleared popup
				ChangeNotificationPopup(NotificationPopupViewModel, NotificationPopupType.UpdateInstallerCleared);
				return;
			}

			// The project must close first, which may include the SaveChanges prompt. A false
			// result leaves the application running.
			bool result = await ProgrammingViewModel.TryCloseProject(NotificationPopupType.SaveChanges);

			// Close Dwez Application if save was successful or dirty
			if (result) 
			{
				var startInfo = new ProcessStartInfo();
				// Starts a new process from the entry assembly's location, the running
				// application's own executable, before this instance shuts down.
				startInfo.FileName = Assembly.GetEntryAssembly().Location;
				var process = new Process { StartInfo = startInfo };
				process.Start();

				CloseApplication();
			}
		}

		private void UpdateEngine_DownloadComplete(object sender, EventArgs e)
		{
			// Shows the update popup as soon as the engine reports the download finished.
			ChangePopup(AutomaticUpdateViewModel);

		}

		private void ProgrammingViewModel_OpenSearchPopup(object sender, EventArgs e)
		{
			ProgrammingViewModel_OpenSearchPopup();
		}

		/// <summary>
		/// The parameterless form serves the Ctrl+F shortcut, and the event form forwards to it.
		/// </summary>
		private void ProgrammingViewModel_OpenSearchPopup()
		{
			ChangePopup(SearchViewModel);
		}

		private void ProgrammingViewModel_OpenNewProjectPopup(object sender, EventArgs e)
		{
			// Rescans the drive-models directory each time, so databases added since startup
			// appear in the new-project popup.
			Session.DatabaseNames = DatabaseEngine.GetAvailableDatabases(Directories.GetAppDriveModelsDirectoryPath()).ToList();
			Session.PlatformCollection = DatabaseEngine.GetAvailablePlatforms(Session.DatabaseNames, Directories.GetAppDriveModelsDirectoryPath());

			ChangePopup(NewProjectViewModel);
		}

		private void ProgrammingViewModel_LoadProjectCommand(object sender, EventArgs e)
		{
			// The keyboard shortcuts reuse the screen's commands, so they follow the same open and
			// close flow as its buttons.
			ProgrammingViewModel.OpenProjectCommand.Execute(null);
		}

		private void ProgrammingViewModel_CloseProjectCommand(object sender, EventArgs e)
		{
			ProgrammingViewModel.CloseProjectCommand.Execute(null);
		}

		private void ProgrammingViewModel_OpenProjectPropertiesPopup(object sender, EventArgs e)
		{
			ChangePopup(ProjectPropertiesViewModel);
		}

		private void ProgrammingViewModel_OpenConnectionSettingsPopup(object sender, EventArgs e)
		{
			ChangePopup(CommunicationSetupViewModel);
		}

		private void ProgrammingViewModelOpenExportPopup(object sender, EventArgs e)
		{
			ChangePopup(ExportViewModel);
		}

		private void ProgrammingViewModelOpenExcelExportPopup(object sender, EventArgs e)
		{
			ChangePopup(ExcelExportViewModel);
		}

		private void ProgrammingViewModelOpenSubroutinePopup(object sender, bool export)
		{
			// The popup is built from the event's flag before ChangePopup calls its Initialize.
			ImportExportSubroutineViewModel.BuildPopup(export);
			ChangePopup(ImportExportSubroutineViewModel);
		}

		private void ProgrammingViewModel_ShowNotificationPopup(object sender, NotificationPopupType notificationPopupType)
		{
			// Checks suppression before clearing the busy state. The NotificationPopupEventArgs
			// overload below clears it first, even when ChangeNotificationPopup then returns
			// early.
			if (DriveStateEngine.SuppressNotifications == false)
			{
				// force busy off
				UnsetBusy();

				ChangeNotificationPopup(NotificationPopupViewModel, notificationPopupType);
			}
		}

		private void ProgrammingViewModel_ShowGenericCommErrorNotificationPopup(object sender, int errorCode)
		{
			// Builds a Custom notification whose body is the localized GenericCommError text with
			// the error code formatted into it, plus a single Close button.
			var eventArgs = new NotificationPopupEventArgs
			{
				NotificationPopupType = NotificationPopupType.Custom,
				Data = new CustomNotificationPopupData
				{
					BodyText = string.Format(CultureManager.GetLocalizedString("Notification_Body_GenericCommError"), errorCode),
					Button1Text = CultureManager.GetLocalizedString("GeneralText_Close"),
					HeaderText = CultureManager.GetLocalizedString("Notification_Body_CommunicationError"),
				}
			};

			ProgrammingViewModel_ShowNotificationPopup(this, eventArgs);
		}

		private void ProgrammingViewModel_ShowNotificationPopup(object sender, NotificationPopupEventArgs args)
		{
			// force busy off
			UnsetBusy();

			ChangeNotificationPopup(NotificationPopupViewModel, args);
		}

		private async void NewProjectViewModel_ProjectInfoCreated(object sender, ProjectInfo projectInfo)
		{
			// The popup is closed before the busy overlay is set, and ChangePopup clears the busy
			// state.
			ChangePopup(null);
			SetBusy(BusyPopupType.Loading);
			
			// CreateNewProject runs only when the current project closed; the busy state is
			// cleared either way.
			if (await ProgrammingViewModel.TryCloseProject(NotificationPopupType.SaveChanges))
			{
				ProgrammingViewModel.CreateNewProject(projectInfo);
			}

			UnsetBusy();
		}

		private void UploadViewModel_UploadInitiated(object sender, KeyValuePair<string, string> decompileFile)
		{
			ChangePopup(null);
			SetBusy(BusyPopupType.Upload);

			// Passes the pair's key and value to the screen as two arguments, under the Upload
			// busy overlay.
			ProgrammingViewModel.Decompile(decompileFile.Key, decompileFile.Value);

			UnsetBusy();

		}

		private void ProjectPropertiesViewModel_ProjectPropertiesSaved(object sender, ProjectInfo e)
		{
			// Closes the properties popup first, then saves the new ProjectInfo under the Loading
			// overlay.
			ChangePopup(null);

			SetBusy(BusyPopupType.Loading);
			ProgrammingViewModel.UpdateProjectPropertiesAndSave(e);
			UnsetBusy();
		}

		private void ProgrammingViewModel_OpenAddUsersPopup(object sender, EventArgs e)
		{
			// Opening in add mode clears Session.UserToRemove; the remove path below leaves
			// whatever the caller set there.
			Session.UserToRemove = null;
			ChangePopup(AddRemoveUserViewModel);
		}

		private void ProgrammingViewModel_OpenRemoveUsersPopup(object sender, EventArgs e)
		{
			ChangePopup(AddRemoveUserViewModel);
		}

		private void ProgrammingViewModel_ShowRenamePopup(object sender, RenamePopupEventArgs e)
		{
			// The popup is filled from the event arguments before ChangePopup initializes it.
			RenameViewModel.BuildRenamePopup(e);
			ChangePopup(RenameViewModel);
		}

		private void ProgrammingViewModel_OpenAboutDwezPopup(object sender, EventArgs e)
		{
			ChangePopup(AboutDwezViewModel);
		}

		private void ProgrammingViewModel_OpenUploadPopup(object sender, EventArgs e)
		{
			ChangePopup(UploadViewModel);
		}
	
		private void PopupViewModel_PopupCloseRequested(object sender, EventArgs e)
		{
			// Every popup's close request is routed to this handler, which simply empties the
			// slot.
			ChangePopup(null);
		}

		private void ChangePopup(PopupViewModel nextPopup)
		{
			// Opening or closing any popup removes the busy overlay first.
			UnsetBusy();

			// The old popup is deinitialized before the new one is set. Passing the popup that is
			// already active deinitializes it and then initializes it again.
			ActivePopup?.Deinitialize();

			if (nextPopup != null)
			{
				ActivePopup = nextPopup;
				ActivePopup.Initialize();
			}
			else
			{
				ActivePopup = null;
			}
		}

		private void ChangeNotificationPopup(PopupViewModel nextPopup, NotificationPopupType type)
		{
			var args = new NotificationPopupEventArgs
			{
				NotificationPopupType = type,
				Data = null,
			};

			ChangeNotificationPopup(nextPopup, args);
		}

		private void ChangeNotificationPopup(PopupViewModel nextPopup, int errorCode)
		{
			var args = new NotificationPopupEventArgs
			{
				NotificationPopupType = NotificationPopupType.DriveReadFailedWithErrorCode,
				Data = null,
			};

			ChangeNotificationPopup(nextPopup, args);
		}

		private void ChangeNotificationPopup(PopupViewModel nextPopup, NotificationPopupEventArgs args)
		{
			// When the drive engine suppresses notifications, nothing changes: the current popup
			// and the busy state stay as they are.
			if (DriveStateEngine.SuppressNotifications == true)
			{
				return;
			}

			// force busy off
			UnsetBusy();

			if (ActivePopup != null)
			{
				ActivePopup.Deinitialize();
			}

			// Any view model other than NotificationPopupViewModel, including null, leaves the
			// slot empty after the current popup is deinitialized.
			if (nextPopup is NotificationPopupViewModel viewModel)
			{
				// The content is built before the popup becomes active and is initialized, so its
				// first binding sees the new text.
				viewModel.BuildNotificationPopup(args);
				ActivePopup = viewModel;
				ActivePopup.Initialize();
			}
			else
			{
				ActivePopup = null;
			}
		}

		private void BuildBusyPopup(BusyPopupType type)
		{
			// Only the two erasing types set a body text. Every other type clears the body, and
			// unlisted types fall back to the Loading header.
			switch (type)
			{
				case BusyPopupType.Download:
					BusyPopupHeader = CultureManager.GetLocalizedString("Busy_Downloading");
					BusyPopupBody = "";
					break;

                case BusyPopupType.Loading:
                    BusyPopupHeader = CultureManager.GetLocalizedString("Busy_Loading");
                    BusyPopupBody = "";
                    break;

                case BusyPopupType.Connecting:
                    BusyPopupHeader = CultureManager.GetLocalizedString("Busy_Connecting");
                    BusyPopupBody = "";
                    break;

                case BusyPopupType.Compiling:
                    BusyPopupHeader = CultureManager.GetLocalizedString("Busy_Compiling");
                    BusyPopupBody = "";
                    break;

                case BusyPopupType.Erasing:
                    BusyPopupHeader = CultureManager.GetLocalizedString("Busy_Erasing");
                    BusyPopupBody = CultureManager.GetLocalizedString("Busy_Erasing_Body");
                    break;

                case BusyPopupType.ErasingAndResetting:
                    BusyPopupHeader = CultureManager.GetLocalizedString("Busy_Erasing");
                    BusyPopupBody = CultureManager.GetLocalizedString("Busy_ErasingAndResetting_Body");
                    break;

                case BusyPopupType.Disconnecting:
                    BusyPopupHeader = CultureManager.GetLocalizedString("Busy_Disconnecting");
                    BusyPopupBody = "";
                    break;

                case BusyPopupType.UploadWriteToDrive:
                    BusyPopupHeader = CultureManager.GetLocalizedString("Busy_WritingParameterToDrive");
                    BusyPopupBody = "";
                    break;

                case BusyPopupType.Upload:
					BusyPopupHeader = CultureManager.GetLocalizedString("Busy_Uploading");
					BusyPopupBody = "";
					break;

				default:
					BusyPopupHeader = CultureManager.GetLocalizedString("Busy_Loading");
					BusyPopupBody = "";
					break;
			}
		}

		private async void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs cancelEventArgs)
		{
			// When maximized, RestoreBounds gives the normal-size position, so the stored Top,
			// Left, Height and Width stay usable for the next Initialize.
			if (MainWindow.WindowState == WindowState.Maximized)
			{
				// Use the Restore Bounds
				Settings.Default.Top = MainWindow.RestoreBounds.Top;
				Settings.Default.Left = MainWindow.RestoreBounds.Left;
				Settings.Default.Height = MainWindow.RestoreBounds.Height;
				Settings.Default.Width = MainWindow.RestoreBounds.Width;
				Settings.Default.IsMaximized = true;
			}
			else
			{
				Settings.Default.Top = MainWindow.Top;
				Settings.Default.Left = MainWindow.Left;
				Settings.Default.Height = MainWindow.Height;
				Settings.Default.Width = MainWindow.Width;
				Settings.Default.IsMaximized = false;
			}

			// Must be set before the first await, because the event handler returns to WPF at that
			// await and a later assignment would not stop the close. Shutdown then happens only
			// through CloseApplication.
			cancelEventArgs.Cancel = true;

			// The bounds above are kept in memory only; they are written by the
			// Settings.Default.Save call inside CloseApplication.
			bool result = await ProgrammingViewModel.TryCloseProject(NotificationPopupType.SaveChanges);
				
			// Close Dwez Application if save was successful or dirty
			if (result) { CloseApplication(); }
		}

		public void CloseApplication()
		{
			// Settings and usage data are saved before teardown, so state changed during this
			// session is written before the engines and handlers are released.
			Settings.Default.Save();
			UpdateUsageData();
			DriveStateEngine.Deinitialize(true);

			Deinitialize();
			// Dispatcher.Invoke runs Shutdown on the UI thread, even when CloseApplication is
			// reached from an await continuation.
			Application.Current.Dispatcher.Invoke(Application.Current.Shutdown);
		}

		private void InitializeUsageData()
		{
			// Falls back to a new UsageData when FileManager returns null.
			Session.UsageData = FileManager.GetCurrentUsageData() ?? new UsageData();

			if (Session.UsageData.ApplicationGuid == Guid.Empty)
			{
				// A freshly generated id is written to disk by UpdateUsageData when the
				// application closes.
				Session.UsageData.ApplicationGuid = Guid.NewGuid();
			}
		}
		private void UpdateUsageData()
		{
			FileManager.SaveUsageData(Session.UsageData);
		}

		private void ShowDwezSetting()
		{
			ProgrammingViewModel.ToggleDisplay();
			// Clears keyboard focus from the element that raised the command.
			Keyboard.ClearFocus();
		}

		private void ShowHelp()
		{
			ProgrammingViewModel.ToggleHelp();
			Keyboard.ClearFocus();
		}

		private async void CloseProjectAndWindow()
		{
			// During an update download the user is asked first, and Cancel leaves the project and
			// window open.
			if (UpdateEngine.IsDownloadInProgress)
			{
				var result = await WaitForNotificationPopup(NotificationPopupType.CancelDownloadOnClose);

				if (result == MessageBoxResult.Cancel)
				{
					return;
				}
			}

			// CloseApplication runs only when the project closed.
			if (await ProgrammingViewModel.TryCloseProject(NotificationPopupType.SaveChanges))
			{
				CloseApplication();
			}
		}

		public void CloseWindow()
		{
			// Close raises the Closing event, so this path also goes through MainWindow_Closing
			// and its save prompt.
			Application.Current.Dispatcher.Invoke(MainWindow.Close);
		}

		public void WindowStateChanged(bool isWindowMaximized)
		{
			// Swaps the title-bar image between Restore for a maximized window and Maximize
			// otherwise.
			TitleBarButton = isWindowMaximized ? "../Images/Title/Restore.png" : "../Images/Title/Maximize.png";
		}

		public void RestoreWindowOnDrag(int MouseXLocation, int MouseYLocation)
		{
			//move window out of view into the app view so can use resize and still move
			//Buffer is 50 pixels needed so the window doesn't appear when resizing using the window's absolute edge
			if (MouseXLocation < MainWindow.Left)
			{
				// For example, with Left 100 and Width 800, a mouse X of 50 sets Left to 0.
				MainWindow.Left = MouseXLocation - 50;
			}
			else if (MouseXLocation > MainWindow.Left + MainWindow.Width)
			{
				// For example, with Left 100 and Width 800, a mouse X of 1000 is past 900, so Left
				// becomes 1000 - 800 + 150 = 350. A mouse X inside the window leaves Left
				// unchanged.
				MainWindow.Left = MouseXLocation - MainWindow.Width + 150;
			}
			MainWindow.Top = MouseYLocation; //Moves the window back to the y axis (window moves all the way up)
		}
	}
}
