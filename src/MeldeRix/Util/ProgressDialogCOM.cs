using System;
using System.Runtime.InteropServices;

// Windows only: other systems compile stubs/ProgressDialogCOM.cs in place of this file.
namespace MeldeRix.Util {

    /// <summary>
    /// The shell's progress dialog coclass; casting it to IProgressDialogCOM queries that interface.
    /// </summary>
    [ComImport]
    [Guid("F8383852-FCD3-11d1-A6B9-006097DF5BD4")]
    internal class ProgressDialogCOM {
    }

    internal static class Win32 {

        public enum ShowWindowCommands {
            Show = 5
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, ShowWindowCommands nCmdShow);
    }
}
