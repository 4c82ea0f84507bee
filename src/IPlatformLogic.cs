/*
 * Lists the folder, version and button handling that each platform's logic supplies.
 */
using System;

namespace Launcher
{
	// What differs between the platforms
	internal interface IPlatformLogic
	{
		string InstallationDirectoryPath { get; set; }
		string GameVersion { get; set; }
		void exitBtn_Click(object sender, EventArgs e);
		void Quit();
		void browseBtn_Click(object sender, EventArgs e);
		void confirmBtn_Click(object sender, EventArgs e);
	}
}
