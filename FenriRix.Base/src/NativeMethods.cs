/*
 * Declares kernel32 entry points to load a native library, look up an exported function by name
 * and unload it.
 */
using System;
using System.Runtime.InteropServices;

namespace FenriRix.Base
{
    // Function as Calls to the Windows operating system.
    public class NativeMethods
    {
        /// <summary>
        /// SetLastError lets callers read the Win32 error code after a zero handle is returned.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr hModule);
    }

}
