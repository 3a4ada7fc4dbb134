/*
 * Wraps user32 calls that read the foreground window's title and bring a window to the foreground
 * by its handle.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace TorraVia.Utils
{
	public class Windows
	{
		#region External
		[DllImport("user32.dll")]
		private static extern int GetForegroundWindow();

		[DllImport("user32.dll")]
		static extern int GetWindowText(int hWnd, StringBuilder text, int count);

		[DllImport("User32.dll")]
		private static extern Int32 SetForegroundWindow(int hWnd);
		#endregion

		#region Public Methods
		public static string GetActiveWindow()
		{
			const int nChars = 256;
			StringBuilder Buff = new StringBuilder(nChars);

			// Titles are cut to 255 characters. An empty string means the window has no title or
			// the call failed.
			if (GetWindowText(GetForegroundWindow(), Buff, nChars) > 0)
			{
				return Buff.ToString();
			}
			return "";
		}
		public static int SetActiveWindow(int hWnd)
		{
			return SetForegroundWindow(hWnd);
		}
		#endregion
	}
}
