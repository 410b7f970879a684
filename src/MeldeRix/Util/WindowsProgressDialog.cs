using System;

namespace MeldeRix.Util
{
	/// <summary>
	/// The values are passed straight to the shell progress dialog as its flag bits.
	/// </summary>
	[Flags]
	public enum ProgDlgFlags {
		Normal = 0x00000000,
		Modal = 0x00000001,
		AutoTime = 0x00000002,
		NoTime = 0x00000004,
		NoMinimize = 0x00000008,
		NoProgressBar = 0x00000010,
		MarqueeProgress = 0x00000020,
		NoCancel = 0x00000040
	}

	/// <summary>
	/// The line index passed to SetLine starts at 1.
	/// </summary>
	public enum ProgDlgLineNumber : int {
		First = 1,
		Second,
		Third
	}

	public enum ProgDlgTimerAction : int {
		Reset = 1,
		Pause,
		Resume
	}

	public class WindowsProgressDialog
	{
        /// <summary>
        /// Every setter caches its value here before forwarding it to the COM dialog, so the
        /// getters never query COM.
        /// </summary>
        private readonly string[] m_msg = new string[3];
		private string m_title;
        private string cancelMsg;
        private int m_complete;
		private int m_total;
		private readonly IProgressDialogCOM m_dialog;
		private readonly IntPtr m_parentHwnd;
		
		/// <param name="parentHwnd">Parent window handle of the dialog.</param>
		/// <remarks>Set to NULL if you want the progress dialogbox to run with a taskbar icon, 
		/// in the case you say "Normal" or "AutoTime". 
		/// (AutoTime gives you an icon, but also a progress Bar). 
		/// Otherwise noTime. If you just wanna a bar, without visible icon in taskbar.
		/// 
		/// This should be set to a real HWND if you don't want an icon in the taskbar and you want to parent the dialog to an existing window.
		/// </remarks>
		public WindowsProgressDialog(IntPtr parentHwnd) {
            this.m_dialog = (IProgressDialogCOM) new ProgressDialogCOM();
			this.m_parentHwnd = parentHwnd;
		}

		public string Title {
			get {
				return m_title;
			}
			set {
				m_title = value;
				m_dialog.SetTitle(value);
			}
		}

        public string CancelMessage {
			get {
				return cancelMsg;
			}
			set {
				cancelMsg = value;
				m_dialog.SetCancelMsg(value, IntPtr.Zero);
			}
		}

		public string FirstLine {
			get {
				return m_msg[0];
			}
			set {
				m_msg[0] = value;
				m_dialog.SetLine(ProgDlgLineNumber.First, value, false, IntPtr.Zero);
			}
		}

		public string SecondLine {
			get {
				return m_msg[1];
			}
			set {
				m_msg[1] = value;
				m_dialog.SetLine(ProgDlgLineNumber.Second, value, false, IntPtr.Zero);
			}
		}

		public string ThirdLine {
			get {
				return m_msg[2];
			}
			set {
				m_msg[2] = value;
				m_dialog.SetLine(ProgDlgLineNumber.Third, value, false, IntPtr.Zero);
			}
		}

		public int Progress {
			get {
				return m_complete;
			}
			set {
				m_complete = value;
				// Progress and MaxProgress each send both values, so whichever is set first is
				// paired with the other's current value, which starts at 0.
				m_dialog.SetProgress(value, m_total);
			}
		}

		public int MaxProgress {
			get {
				return m_total;
			}
			set {
				m_total = value;
				// Sends the current progress with the new total, so the bar rescales at once.
				m_dialog.SetProgress(m_complete, value);
			}
		}

		public bool HasUserCancelled {
			get {
				return m_dialog.HasUserCancelled();
			}
		}

		/// <summary>
		/// Starting the dialog does not always make it visible, so its window handle is fetched
		/// through IOleWindow and shown explicitly.
		/// </summary>
		public void Show(ProgDlgFlags dlgFlags)
		{
			m_dialog.StartProgressDialog(m_parentHwnd, null, dlgFlags, IntPtr.Zero);

		    ((IOleWindowCOM) m_dialog).GetWindow(out var hWnd);
		    Win32.ShowWindow(hWnd, Win32.ShowWindowCommands.Show);
        }


		public void Close() {
			m_dialog.StopProgressDialog();
		}

        public void SetTimer(ProgDlgTimerAction action) {
            m_dialog.Timer(action, IntPtr.Zero);
        }
    }//end class
}
