/*
 * Application startup for a WPF program built on a base class that takes an identifying Guid and
 * reports a second running instance through ShowInstanceError. PreInitialize runs HandleUpdate and
 * then SetLanguage, and startup halts as soon as either returns false. Start points the
 * |DataDirectory| connection-string token at the Model folder, then initializes the main window's
 * view model and routes IPC messages to it. GetPartsToCompose collects screen data contexts plus a
 * new Session and OutputConsole. Unhandled UI-thread exceptions are logged and shown in a
 * localized dialog.
 */
using RenvarelLib.Logging;
using FenriRix.Base;
using FenriRix.Core;
using FenriRix.Utilities;
using FenriRix.Windows;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows;
using Constants = FenriRix.Base.Constants;

namespace FenriRix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        public App() : base(new Guid("67F19463-20DC-4E63-A8BE-2CA097A9BEF0"))
        {
            // Set in the constructor, so Telerik automation peers are disabled before Start
            // creates any window.
            Telerik.Windows.Automation.Peers.AutomationManager.AutomationMode = Telerik.Windows.Automation.Peers.AutomationMode.Disabled;
            // Subscribed here so that exceptions raised during PreInitialize and Start also reach
            // the handler.
            Dispatcher.UnhandledException += OnDispatcherUnhandledException;
        }

        /// <summary>
        /// Perform pre-initialization functions.
        /// </summary>
        /// <returns>False if application is unable to start; true otherwise.</returns>
        protected override bool PreInitialize()
        {
            // Update handling runs first: if an installer is launched, the language is never set
            // and startup stops.
            if (HandleUpdate() == false)
            {
                return false;
            }
            if (SetLanguage() == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Alert the user that the program is already running.
        /// </summary>
        protected override void ShowInstanceError()
        {
            MessageBox.Show(CultureManager.GetLocalizedString("Startup_InstanceRunningErrorMessage"),
                CultureManager.GetLocalizedString("Startup_InstanceRunningErrorCaption"),
                MessageBoxButton.OK,
                MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Install any available updates.
        /// </summary>
        private bool HandleUpdate()
        {
            // Run the updated installer and close the application.
            if (FenriRix.Properties.Settings.Default.IsUpdateReady == true)
            {
                // The installer file name and its expected hash come from settings saved earlier;
                // the file is looked for in the app temp directory.
                string installerPath = System.IO.Path.Combine(Directories.GetAppTempDirectoryPath(), FenriRix.Properties.Settings.Default.UpdateFileName);
                string installerHash = FenriRix.Properties.Settings.Default.UpdateFileHash;
                if (Base.Utilities.FileUtilities.VerifyInstaller(installerPath, installerHash) == false)
                {
                    // A bad or missing installer is deleted if present, and delete errors are
                    // swallowed so startup can continue.
                    if (System.IO.File.Exists(installerPath))
                    {
                        try { System.IO.File.Delete(installerPath); } catch (Exception) { }
                    }

                    // Clearing the flags and saving means later launches stop retrying this
                    // installer.
                    FenriRix.Properties.Settings.Default.UpdateFileCleared = true;
                    FenriRix.Properties.Settings.Default.IsUpdateReady = false;
                    FenriRix.Properties.Settings.Default.UpdateFileName = string.Empty;
                    FenriRix.Properties.Settings.Default.UpdateFileHash = string.Empty;
                    FenriRix.Properties.Settings.Default.Save();

                    // Returning true lets the current version start normally.
                    return true;
                }
                else
                {
                    // With --noupdate the installer is not run, but IsUpdateReady stays true, so
                    // the next launch without the flag will run it.
                    if (Environment.GetCommandLineArgs().Contains("--noupdate"))
                    {
                        return true;
                    }

                    System.Diagnostics.Process installer = new System.Diagnostics.Process
                    {
                        StartInfo = new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = installerPath
                        }
                    };
                    // The installer is started in its own process and the result is false, so this
                    // instance does not finish starting.
                    installer.Start();

                    return false;
                }
            }

            return true;
        }

        private void ClearPreviousInstaller(bool deleteFile = false)
        {
        }

        /// <summary>
        /// Set the application language to the user configured language. If not available, try the local machine language.
        /// If neither are available, revert to English.
        /// </summary>
        private bool SetLanguage()
        {
            // Languages are tried in this order: the saved setting, then the machine culture, then
            // the first entry in ApplicationLanguages.
            IEnumerable<System.Globalization.CultureInfo> validLanguages = Constants.Languages.ApplicationLanguages.Values;
            System.Globalization.CultureInfo localMachineLanguage = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo userConfiguredLanguage = FenriRix.Properties.Settings.Default.Language;

            if (validLanguages.Contains(userConfiguredLanguage))
            {
                CultureManager.ChangeCulture(userConfiguredLanguage);
            }
            else if (validLanguages.Contains(localMachineLanguage))
            {
                CultureManager.ChangeCulture(localMachineLanguage);
            }
            else
            {
                // First() throws if ApplicationLanguages is empty.
                CultureManager.ChangeCulture(validLanguages.First());
            }

            // Every branch reaches this line, so SetLanguage never stops startup.
            return true;
        }

        protected override string GetRootDirectoryPath()
        {
            return Directories.GetAppDirectoryPath();
        }

        protected override void Start()
        {
            // MainWindow is only read after base.Start has run.
            base.Start();

            //Access folder through the DB.Entity framework without having to expose Connection string.
            string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Model");
            // Entity Framework connection strings that use |DataDirectory| will resolve to the
            // Model folder next to the executing assembly.
            System.AppDomain.CurrentDomain.SetData("DataDirectory", path);

            // If the DataContext is any other type, both initialization and the IPC subscription
            // are skipped.
            if (this.MainWindow.DataContext is MainWindowViewModel)
            {
                var viewModel = this.MainWindow.DataContext as MainWindowViewModel;
                EventLog.LogInfo("Main Window Initializing...");
                // Wait() blocks this thread until initialization finishes; a failure is rethrown
                // wrapped in an AggregateException.
                viewModel.Initialize(this.MainWindow).Wait();
                // Subscribed only after initialization has finished, so received files reach a
                // ready view model.
                _IpcManager.RecievedMessage += viewModel.RecieveFile;
                EventLog.LogInfo("Main Window Initialized.");
            }
        }

        protected override IEnumerable<object> GetPartsToCompose()
        {
            // Find and add all initialized controls to the set of parts to compose.
            List<object> controlSet = new List<object>();
            // Screens with no DataContext are left out; the remaining data contexts are added in
            // ScreenManager order.
            ScreenManager.Screens.Where(s => s.DataContext != null).Select(s => s.DataContext).ToList().ForEach(controlSet.Add);
            // Each call adds a new Session and a new OutputConsole.
            controlSet.Add(new Session());

            // Add the output console.
            controlSet.Add(new OutputConsole());

            return controlSet;
        }

        protected override Window CreateSplashScreen()
        {
            return new Windows.SplashScreen();
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string errorTitle, errorMessage;

            // Check for a specific missing dependency and show a helpful message
            if (e.Exception is ConfigurationErrorsException)
            {
                errorTitle = CultureManager.GetLocalizedString("Crash_DbProviderFactories_Title");
                errorMessage = string.Format(CultureManager.GetLocalizedString("Crash_DbProviderFactories_Message"));
            }
            else
            {
                errorTitle = CultureManager.GetLocalizedString("Crash_Generic_Title");
                // The generic message has the logs directory path filled in.
                errorMessage = string.Format(CultureManager.GetLocalizedString("Crash_Generic_Message"), Directories.GetLogsDirectoryPath());
            }

            // The full exception is logged before the modal dialog; e.Handled is left false, so
            // WPF still treats the exception as unhandled.
            EventLog.LogError(e.Exception.ToString());
            MessageBox.Show(errorMessage, errorTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }
}
