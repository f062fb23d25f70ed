/*
 * Detects whether this is the first running copy of the application by taking a global named mutex
 * keyed on a guid. It also separately checks for other processes with the entry assembly's name.
 * Static helpers restore the main window of the earliest-started other such process and bring it
 * to the foreground, and Exit disposes the mutex.
 */
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace Ixbeza.App.Utilities
{
    public class InstanceManager
    {
        private Mutex _Mutex;

        /// <summary>
        /// True only when this constructor created the mutex, meaning no other copy held it.
        /// </summary>
        public readonly bool IsOnlyInstance;
        public readonly bool DwezRunning;

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(System.IntPtr handle, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(System.IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsZoomed(System.IntPtr hWnd);

        public InstanceManager(System.Guid guid)
        {
            // The Global\ prefix makes the mutex visible across sessions, so copies in other user
            // sessions count as well.
            _Mutex = new Mutex(true, @"Global\" + guid.ToString(), out IsOnlyInstance);

            var currentProcess = Process.GetCurrentProcess();
            DwezRunning = Process.GetProcessesByName(Assembly.GetEntryAssembly().GetName().Name)
                                 .Any(p => p.Id != currentProcess.Id);
        }

        public void Exit()
        {
            _Mutex.Dispose();
        }

        public static void FocusOn(Process p)
        {
            System.IntPtr hWnd = p.MainWindowHandle;

            // A maximized window is shown with code 5 so that it stays maximized; any other window
            // gets code 9, which restores it from minimized.
            var restoreFunction = IsZoomed(hWnd) ? 5 : 9;
            ShowWindow(hWnd, restoreFunction);
            SetForegroundWindow(hWnd);
        }

        public static void FocusOnOldestInstance()
        {
            // Throws if the current process is not in the list. When no other process remains,
            // nothing is focused.
            var procs = Process.GetProcessesByName(Assembly.GetEntryAssembly().GetName().Name).ToList();

            var currentProcess = Process.GetCurrentProcess();
            procs.Remove(procs.First(p => p.Id == currentProcess.Id));

            // The earliest start time wins, and that process's main window is raised.
            var oldest = procs.OrderBy(p => p.StartTime).FirstOrDefault();
            if (oldest != null) FocusOn(oldest);
        }
    }
}
