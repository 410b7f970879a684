// Stand-in for the Windows shell's progress dialog (the COM coclass) and user32's ShowWindow,
// which Mono on other systems lacks. It shows no window: each call is written as one line to
// standard error. The Windows build compiles src/MeldeRix/Util/ProgressDialogCOM.cs instead.
using System;

namespace MeldeRix.Util {

    internal class ProgressDialogCOM : IProgressDialogCOM, IOleWindowCOM {

        public void StartProgressDialog(IntPtr hwndParent, object punkEnableModless, ProgDlgFlags dwFlags, IntPtr pvReserved) {
            Console.Error.WriteLine("progress dialog: start " + dwFlags);
        }

        public void StopProgressDialog() {
            Console.Error.WriteLine("progress dialog: stop");
        }

        public void SetTitle(string pwzTitle) {
            Console.Error.WriteLine("progress dialog: title " + pwzTitle);
        }

        public void SetAnimation(IntPtr hInstAnimation, uint idAnimation) {
        }

        /// <summary>
        /// Always false in this stub, so callers never see a cancel, whereas the shell's dialog
        /// returns true once the user has pressed Cancel.
        /// </summary>
        public bool HasUserCancelled() {
            return false;
        }

        public void SetProgress(int dwCompleted, int dwTotal) {
            Console.Error.WriteLine("progress dialog: progress " + dwCompleted + "/" + dwTotal);
        }

        public void SetProgress64(ulong ullCompleted, ulong ullTotal) {
        }

        public void SetLine(ProgDlgLineNumber dwLineNum, string pwzString, bool fCompactPath, IntPtr pvReserved) {
            Console.Error.WriteLine("progress dialog: line " + (int)dwLineNum + " " + pwzString);
        }

        public void SetCancelMsg(string pwzCancelMsg, IntPtr pvReserved) {
            Console.Error.WriteLine("progress dialog: cancel message " + pwzCancelMsg);
        }

        public void Timer(ProgDlgTimerAction dwTimerAction, IntPtr pvReserved) {
            Console.Error.WriteLine("progress dialog: timer " + dwTimerAction);
        }

        /// <summary>
        /// Gives a zero handle in this stub, whereas the shell's dialog returns its own window's
        /// handle.
        /// </summary>
        public void GetWindow(out IntPtr phwnd) {
            phwnd = IntPtr.Zero;
        }

        public void ContextSensitiveHelp(bool fEnterMode) {
        }
    }

    internal static class Win32 {

        public enum ShowWindowCommands {
            Show = 5
        }

        public static bool ShowWindow(IntPtr hWnd, ShowWindowCommands nCmdShow) {
            Console.Error.WriteLine("progress dialog: window shown");
            return true;
        }
    }
}
