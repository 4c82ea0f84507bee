/*
 * Keeps the installation folder in memory and in a text file beside the launcher, reads and writes
 * the installed version, and handles Browse, Confirm and Exit.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Launcher
{
	// Platform logic for Windows; MacLogic derives from it
	internal class WindowsLogic : IPlatformLogic
	{
		// The confirmed installation folder is saved beside the launcher
		static readonly string s_savedDirectoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installdir.txt");

		LauncherLogic m_logic;

		public string InstallationDirectoryPath { get; set; }

		// The installed version is kept in localversion in the installation folder
		public string GameVersion {
			get {
				// Plain concatenation needs the folder to end in a separator; a missing file reads
				// as None.
				string path = InstallationDirectoryPath + "localversion";
				return File.Exists(path) ? File.ReadAllText(path) : "None";
			}
			set { File.WriteAllText(InstallationDirectoryPath + "localversion", value); }
		}

		public WindowsLogic(LauncherLogic logic) {
			m_logic = logic;
			if (File.Exists(s_savedDirectoryPath)) {
				InstallationDirectoryPath = File.ReadAllText(s_savedDirectoryPath);
			} else {
				// With no saved file, C:\Games as current folder gives C:\Games\SkyKnights\.
				InstallationDirectoryPath = Path.Combine(Environment.CurrentDirectory, "SkyKnights") + Path.DirectorySeparatorChar;
			}
		}

		public void exitBtn_Click(object sender, EventArgs e) {
			Quit();
		}

		public void Quit() {
			Application.Exit();
		}

		public void browseBtn_Click(object sender, EventArgs e) {
			using (FolderBrowserDialog dialog = new FolderBrowserDialog()) {
				dialog.SelectedPath = InstallationDirectoryPath.TrimEnd(Path.DirectorySeparatorChar);
				if (dialog.ShowDialog() == DialogResult.OK) {
					// The dialog gets the path without its trailing separator, and the chosen path
					// gets one back.
					m_logic.ChangeInstallationDirectory(dialog.SelectedPath + Path.DirectorySeparatorChar);
					m_logic.GUI.ChangeInstallationDirectory(InstallationDirectoryPath);
				}
			}
		}

		public void confirmBtn_Click(object sender, EventArgs e) {
			File.WriteAllText(s_savedDirectoryPath, InstallationDirectoryPath);
		}
	}
}
