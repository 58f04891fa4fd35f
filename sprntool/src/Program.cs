/*
 * Runs the program as a single instance guarded by a named mutex. When the mutex already exists, a
 * copy started without arguments brings the running window to the front and exits. Otherwise it
 * creates the mutex and runs the main form, optionally with one file argument.
 */
using System;
using System.Windows.Forms;

using System.Threading;

using sprncore;


namespace sprntool
{
	static class Program
	{
		private const string SPRN_MTX_NAME = "__sprntool_mtx__";
		private static Mutex _singleton_mtx;

		private const string APP_TITLE = "БПУ \"Спектр-ДС\"";

		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				// OpenExisting throws when no mutex has this name, so the catch block below is the
				// startup path of the first instance.
				_singleton_mtx = Mutex.OpenExisting(SPRN_MTX_NAME);
				
				_singleton_mtx.Close();
				
				if (args.Length == 0)
				{
					IntPtr hwnd = WinAPI.FindWindow(null, APP_TITLE);
					if (hwnd != IntPtr.Zero)
					{
						// A minimized window gets a system message before it is brought forward.
						if (WinAPI.IsIconic(hwnd))
						{
							WinAPI.SendMessage(hwnd, 0x112, (IntPtr) 0xF120, IntPtr.Zero);
						}
						WinAPI.SetForegroundWindow(hwnd);
					}
				}
			}
			catch
			{
				bool created;
				_singleton_mtx = new Mutex(true, SPRN_MTX_NAME, out created);
				// Another instance that created the mutex after the check above runs instead.
				if (!created)
					return;
				
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				
				string file_name = (args.Length == 1) ? args[0] : null;
				using (frmMain form = new frmMain(file_name))
				{
					// With a file argument, the form runs only when its auto_update is set;
					// otherwise it is disposed without being shown.
					if (file_name == null || form.auto_update)
					{
						Application.Run(form);
						_singleton_mtx.Close();
					}
				}
			}
		}
	}
}
