/*
 * Provides a WPF application base that allows only one running copy, sets up log and data folders,
 * and composes MEF parts before bringing the main window forward. The constructor runs the
 * PreInitialize hook, attaches assembly resolution and crash logging, and creates the folders. It
 * then uses InstanceManager and IpcManager to decide whether to start, or to hand its first
 * argument to an earlier copy and quit. A first copy starts its pipe listener and shows a splash
 * on its own STA thread. A background thread then marshals Initialize onto the app dispatcher,
 * which calls the overridable Start and closes the splash.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RenvarelLib.Events;
using RenvarelLib.Logging;
using RenvarelLib.Wpf.Windows;
using EventLog = RenvarelLib.Logging.EventLog;
using IOPath = System.IO.Path;
using IODirectory = System.IO.Directory;
using System.IO;
using Ixbeza.App.Utilities;

namespace Ixbeza.App
{
    public abstract class IxbezaApp : Application
    {
        /// <summary>
        /// Started when the splash appears; Initialize waits until it passes 0.5 s before closing
        /// the splash.
        /// </summary>
        private readonly Stopwatch _splashTimer = new Stopwatch();
        /// <summary>
        /// The splash thread writes this field, and the constructor's thread polls it until it is
        /// set; Initialize sets it back to null after closing the window.
        /// </summary>
        private Window _splashScreen;
        /// <summary>
        /// Stays null when PreInitialize returns false, because the constructor returns before
        /// assigning it, which is why OnExit uses null-conditional calls.
        /// </summary>
        protected readonly InstanceManager _InstanceManager;
        protected readonly IpcManager _IpcManager;

        #region Error Methods

        /// <summary>
        /// Called just before shutdown when another copy holds the mutex but no other process with
        /// the entry assembly's name was found.
        /// </summary>
        protected abstract void ShowInstanceError();

        #endregion Error Methods

        #region Public Properties

        /// <summary>
        /// Backed by AppDomain data under "LogsDirectory", so it reads null until
        /// CreateDefaultDirectories or a caller sets it; DataPath works the same way.
        /// </summary>
        public static string LogsPath
        {
            get { return AppDomain.CurrentDomain.GetData("LogsDirectory") as string; }
            set { AppDomain.CurrentDomain.SetData("LogsDirectory", value); }
        }

        public static string DataPath
        {
            get { return AppDomain.CurrentDomain.GetData("DataDirectory") as string; }
            set { AppDomain.CurrentDomain.SetData("DataDirectory", value); }
        }

        #endregion Public Properties

        #region Ctor

        /// <summary>
        /// The guid names both the global mutex and the pipe, so every copy must pass the same
        /// value to detect and reach the others.
        /// </summary>
        protected IxbezaApp(Guid guid)
        {
            // Shutdown only requests exit; the return keeps the rest of construction from running.
            if (!PreInitialize())
            {
                Shutdown();
                return;
            }

            // These handlers are attached before the folders exist, so a failure during folder or
            // log setup is still caught by the crash handler.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            CreateDefaultDirectories();

            // Must follow CreateDefaultDirectories, which is what sets LogsPath.
            EventLog.Initialize(LogsPath);
            EventLog.LogInfo("Event Log Initialized, Log Directory: {0}", AppDomain.CurrentDomain.GetData("LogsDirectory"));

            _InstanceManager = new InstanceManager(guid);
            _IpcManager = new IpcManager(guid);

            if (!_InstanceManager.IsOnlyInstance)
            {
                EventLog.LogWarn("App tried to start while another instance was running.");

                // The mutex is held elsewhere and another same-named process exists, so the
                // arguments go to it and its window is raised; otherwise the derived error is
                // shown.
                if (_InstanceManager.DwezRunning)
                {
                    PassArgsToOriginal();
                    InstanceManager.FocusOnOldestInstance();
                }
                else
                {
                    ShowInstanceError();
                }

                Shutdown();
                return;
            }

            // Only the first copy listens on the pipe, so Send calls from later copies reach it.
            _IpcManager.Initialize();

            // The splash is skipped when there is no managed entry assembly.
            if (Assembly.GetEntryAssembly() != null)
            {
                ShowSplashScreen();
            }

            // This work runs off the constructor's thread so the constructor can return, while
            // each Invoke below runs its step on the application dispatcher's thread.
            new Thread(() =>
            {
                Dispatcher.Invoke(Initialize);

                // Polls every 100 ms, each check marshalled to the UI thread, until a main window
                // has been assigned.
                while (Dispatcher.Invoke(() => MainWindow == null))
                {
                    Thread.Sleep(100);
                }

                Dispatcher.Invoke(() =>
                {
                    // Setting Topmost and then clearing it brings the window in front of others
                    // without leaving it pinned; nothing happens if it is already topmost.
                    if (!MainWindow.Topmost)
                    {
                        MainWindow.Topmost = true;
                        MainWindow.Show();
                        MainWindow.Activate();
                        MainWindow.Topmost = false;
                    }
                });
            }).Start();
        }

        #endregion Ctor

        #region Publics

        private void PassArgsToOriginal()
        {
            // Drops arguments ending in ".exe", which removes the program path at the front of
            // GetCommandLineArgs. Only the first remaining argument is sent; for example, "app.exe
            // file.txt other" sends "file.txt".
            var args = Environment.GetCommandLineArgs().Where(arg => !arg.EndsWith(".exe"));
            if (args.Count() > 0) _IpcManager.Send(args.FirstOrDefault());
        }

        /// <summary>
        /// Releasing the mutex and stopping the listener lets a later copy become the first.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            _InstanceManager?.Exit();
            _IpcManager?.Exit();
            base.OnExit(e);
        }

        #endregion Publics

        #region Protecteds

        #region Virtuals

        /// <summary>
        /// Runs on the UI thread, so the sleep loop below blocks that thread until the splash has
        /// been shown for over half a second.
        /// </summary>
        private void Initialize()
        {
            Start();

            // Wait until splash has been visible for .5 sec
            if (_splashScreen != null)
            {
                while (_splashTimer.Elapsed.TotalSeconds <= 0.5)
                {
                    Thread.Sleep(50);
                }

                _splashTimer.Stop();
                // The splash lives on its own dispatcher, so it is closed through that dispatcher,
                // and InvokeShutdown then ends its Dispatcher.Run loop so the splash thread exits.
                _splashScreen.Dispatcher.Invoke(() =>
                {
                    _splashScreen.Close();
                });

                _splashScreen.Dispatcher.InvokeShutdown();

                _splashScreen = null;
            }
        }

        /// <summary>
        /// This method is meant to be overridden with logic that needs to run before
        /// the App is initialized. Return true to continue with initialization
        /// or return false to quit the app before initializing
        /// </summary>
        protected virtual bool PreInitialize()
        {
            return true;
        }

        /// <summary>
        /// Gathers the DataContext of each UserControl in application resources, extra parts from
        /// GetPartsToCompose, the main window's DataContext and the app itself, then satisfies
        /// their imports. It expects MainWindow to be assigned by this point.
        /// </summary>
        protected virtual void Start()
        {
            var viewsAndViewModels = Resources.Values
                .OfType<UserControl>()
                .Where(uc => uc.DataContext != null)
                .Select(uc => uc.DataContext)
                .ToList();

            GetPartsToCompose()
                .ToList().ForEach(viewsAndViewModels.Add);

            viewsAndViewModels.Add(MainWindow.DataContext);
            viewsAndViewModels.Add(this);

            AggregateCatalog catalogs = GetCatalogs();

            // Only the child catalogs are passed, because Compose wraps them in a fresh
            // AggregateCatalog.
            Compose(viewsAndViewModels, catalogs.Catalogs.ToArray());
        }

        protected virtual IEnumerable<object> GetPartsToCompose()
        {
            return new List<object>();
        }

        protected virtual AggregateCatalog GetCatalogs()
        {
            return new AggregateCatalog();
        }

        #endregion Virtuals

        /// <summary>
        /// Composes only this application object against the given catalogs.
        /// </summary>
        protected void Compose(params ComposablePartCatalog[] catalogs)
        {
            List<object> parts = new List<object>
            {
                this
            };

            Compose(parts, catalogs);
        }

        protected void Compose(IEnumerable<object> parts, params ComposablePartCatalog[] catalogs)
        {
            AggregateCatalog catalog = new AggregateCatalog();
            catalogs.ToList().ForEach(catalog.Catalogs.Add);

            // The container is local, so parts are composed once and the container is not kept for
            // later lookups.
            CompositionContainer container = new CompositionContainer(catalog);
            container.ComposeParts(parts.ToArray());
        }

        protected virtual Window CreateSplashScreen()
        {
            return new PlainSplashScreen();
        }

        private void ShowSplashScreen()
        {
            // The splash gets its own STA thread and dispatcher so it keeps rendering while the UI
            // thread is busy in Initialize.
            Thread splashThread = new Thread(() =>
            {
                _splashScreen = CreateSplashScreen();
                _splashScreen.Show();
                _splashTimer.Start();

                Dispatcher.Run();
            });

            splashThread.SetApartmentState(ApartmentState.STA);
            splashThread.Start();

            // Blocks the constructor until the splash thread has assigned the window, so
            // Initialize later sees a non-null splash.
            while (_splashScreen == null)
            {
                Thread.Sleep(100);
            }
        }

        protected virtual string GetRootDirectoryPath()
        {
            // Defaults to the folder of the assembly that contains this class.
            return IOPath.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        protected void CreateDefaultDirectories(string logsFolder = "Logs", string dataFolder = "Data")
        {
            string root = GetRootDirectoryPath();
            CreateDefaultDirectories(root, logsFolder, dataFolder);
        }

        protected void CreateDefaultDirectories(string root, string logsFolder, string dataFolder)
        {
            var dataDirectory = IOPath.Combine(root, dataFolder);
            var logsDirectory = IOPath.Combine(root, logsFolder);

            // CreateDirectory does nothing when the folder already exists, so repeated starts
            // reuse the same folders.
            IODirectory.CreateDirectory(dataDirectory);
            IODirectory.CreateDirectory(logsDirectory);

            DataPath = dataDirectory;
            LogsPath = logsDirectory;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);

        protected void SetBinFolder(string subFolder)
        {
            // Falls back to "." when the directory name is null; for example, subFolder "x64" with
            // the exe in C:\App gives C:\App\x64.
            SetBinDirectory(IOPath.Combine(IOPath.GetDirectoryName(Assembly.GetEntryAssembly().Location) ?? ".", subFolder));
        }

        protected void SetBinDirectory(string directory)
        {
            // Adds the folder to this process's native DLL search path; the return value is
            // ignored.
            SetDllDirectory(directory);
        }

        #endregion Protecteds

        #region Privates

        /// <summary>
        /// Probes the entry assembly's folder, then its "Modules" and "bin" subfolders, and returns
        /// the first match, or null so resolution fails as usual.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (Assembly.GetEntryAssembly() != null && Assembly.GetEntryAssembly().Location != null)
            {
                var folder = IOPath.GetDirectoryName(Assembly.GetEntryAssembly().Location) ?? ".";

                return TryLoadAssembly(args.Name, folder)
                    ?? TryLoadAssembly(args.Name, folder, "Modules")
                    ?? TryLoadAssembly(args.Name, folder, "bin");
            }

            return null;
        }

        private Assembly TryLoadAssembly(string name, params string[] paths)
        {
            var fileName = new AssemblyName(name).Name + ".dll";
            var fullPath = IOPath.Combine(IOPath.Combine(paths), fileName);

            if (File.Exists(fullPath))
            {
                return Assembly.LoadFrom(fullPath);
            }

            return null;
        }

        /// <summary>
        /// Writes the exception text to a timestamped file in the logs folder, or in the working
        /// folder when LogsPath is unset, then ends the process with exit code -1.
        /// </summary>
        protected virtual void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception)
            {
                try
                {
                    string directory;
                    try { directory = LogsPath ?? "."; }
                    catch { directory = "."; }

                    File.WriteAllText(
                        IOPath.Combine(directory, $"CrashDump - {DateTime.Now.ToString("yyyyMMdd - HHmmss")}.txt"),
                        (e.ExceptionObject as Exception).ToString());
                }
                finally
                {
                    (e.ExceptionObject as Exception).ToString();
                }
            }

            Environment.Exit(-1);
        }

        #endregion Privates
    }
}
