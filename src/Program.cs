/*
 * Starts the launcher by running its main window's message loop.
 */
using System;
using System.Windows.Forms;

namespace Launcher
{
	static class Program
	{
		[STAThread]
		static void Main() {
			Application.Run(new LauncherForm());
		}
	}
}
