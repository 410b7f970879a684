/*
 * Declares the shell's progress dialog and IOleWindow COM interfaces so that managed code can
 * drive the dialog and get its window handle. Both derive straight from IUnknown, so the runtime
 * calls each method by its slot position, not by name. Strings cross as UTF-16 pointers and BOOLs
 * as 32-bit values.
 */
using System;
using System.Runtime.InteropServices;

namespace MeldeRix.Util {

    /// <summary>
    /// The shell's IProgressDialog; the methods stand in vtable order.
    /// </summary>
    [ComImport]
    [Guid("EBBC7C04-315E-11d2-B62F-006097DF5BD4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IProgressDialogCOM {
        void StartProgressDialog(IntPtr hwndParent, [MarshalAs(UnmanagedType.IUnknown)] object punkEnableModless, ProgDlgFlags dwFlags, IntPtr pvReserved);
        void StopProgressDialog();
        void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pwzTitle);
        void SetAnimation(IntPtr hInstAnimation, uint idAnimation);
        /// <summary>
        /// PreserveSig keeps the native return value as the method's result, rather than turning a
        /// failing HRESULT into an exception, and the BOOL is marshalled to bool.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.Bool)]
        bool HasUserCancelled();
        void SetProgress(int dwCompleted, int dwTotal);
        void SetProgress64(ulong ullCompleted, ulong ullTotal);
        void SetLine(ProgDlgLineNumber dwLineNum, [MarshalAs(UnmanagedType.LPWStr)] string pwzString, [MarshalAs(UnmanagedType.Bool)] bool fCompactPath, IntPtr pvReserved);
        void SetCancelMsg([MarshalAs(UnmanagedType.LPWStr)] string pwzCancelMsg, IntPtr pvReserved);
        void Timer(ProgDlgTimerAction dwTimerAction, IntPtr pvReserved);
    }

    [ComImport]
    [Guid("00000114-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleWindowCOM {
        void GetWindow(out IntPtr phwnd);
        void ContextSensitiveHelp([MarshalAs(UnmanagedType.Bool)] bool fEnterMode);
    }
}
