using System;
using System.Net;
using System.Threading.Tasks;			// Task
using System.Diagnostics; 				// Process
using System.IO;
using Ionic.Zip;

namespace Launcher
{
	/// <summary>
	/// Launcher logic.
	/// </summary>
	internal class LauncherLogic
	{
		// GUI
		ILauncherGUI m_gui;
		// Platform logic
		IPlatformLogic m_platformLogic;
		// Platform
		Platform m_platform;

		// The launcher's path is determined by the platform logic

		// Launcher's version
		string m_launcherVersionInManifest;
		// Client's version
		string m_clientVersionInManifest;

		// URL
		string m_packageUrl;
		string m_manifestUrl;
		string m_patchNotesUrl;

		string m_launchPath;

		public string InstallationDirectoryPath { 
			get { return m_platformLogic.InstallationDirectoryPath; } 
			set { m_platformLogic.InstallationDirectoryPath = value; } }
		public string LauncherVersion { get { return "2.0.10"; } }
		public string GameVersion { 
			get { return m_platformLogic.GameVersion; } 
			set { m_platformLogic.GameVersion = value; } }

		public ILauncherGUI GUI { get { return m_gui; } }

		public LauncherLogic(ILauncherGUI gui) {
			m_gui = gui;
			InitLogic();
		}

		private void InitLogic() {
			ReadConfig();
			m_platform = DeterminePlatform();

			// Force init platform logic installation path, since we cannot do this in platform logic ctor (InitLogic won't be called)
			ChangeInstallationDirectory(InstallationDirectoryPath);

			// This call is after DeterminePlatform() because we need m_platformLogic to be initialized
			m_gui.ShowDebugMessage("In InitLogic. Trying to call InvokeChangeInstallationDirectory() with parameter: " + InstallationDirectoryPath);
			m_gui.ChangeInstallationDirectory(InstallationDirectoryPath);
		}

		private void ReadConfig() {
			// Default URLs
			m_packageUrl = "http://www.game-studio.example/storage/SkyKnights.zip";
			m_manifestUrl = "http://www.game-studio.example/storage/Manifest.txt";
			m_patchNotesUrl = "http://www.game-studio.example/storage/PatchNotes.txt";
		}

		private Platform DeterminePlatform() {
			// Determine if we are on Windows or Unix (OSX).
			// If we are on Unix then some paths needs to be updated.
			// This function will be called once during initialization of update logic.

			// Determine platform
			int p = (int) Environment.OSVersion.Platform;
			
			// OSX is run as Unix
			if ((p == (int) PlatformID.Unix) || (p == 128))
			{ // Unix or Mac
				System.Console.WriteLine ("Running on Unix/Mac");

				// Create platform logic
				m_platformLogic = new MacLogic(this);

				m_launchPath = Environment.CurrentDirectory + "/SkyKnights/SkyKnights.app/Contents/MacOS/SkyKnights";
				// Hack until we can read from external manifest file and get the URL of the app
				m_packageUrl = "http://downloads.example/SkyKnights/SkyKnights_Mac.zip";
				
				return Platform.OSX;

			}

			// Windows
			System.Console.WriteLine ("NOT running on Unix");

			// Create platform logic
			m_platformLogic = new WindowsLogic(this);

			return Platform.Windows;
		}

		public void exitBtn_Click(object sender, EventArgs e) {
			m_platformLogic.exitBtn_Click(sender, e);
		}

		public void Quit() {
			m_platformLogic.Quit();
		}

		public void greenlightBtn_Click(object sender, EventArgs e) {
			m_platformLogic.exitBtn_Click(sender, e);
		}

		public void playBtn_Click(object sender, EventArgs e) {
			if (m_platform == Platform.Windows) {
				Process.Start(m_launchPath);
				return;
			}
			Process.Start (m_launchPath);
		}

		public async Task updateBtn_Click(object sender, EventArgs e) {
			// Disable the update button
			m_gui.UpdateButton_SetVisible(false);

			// -1. Download package

			await DownloadPackage();

			// 0. Force delete installing directory

			await DeleteInstallation();

			// 1. Unzip package

			await UnzipPackage();

			// 2. Delete package (and manifest) and update version

			await DeletePackageAndUpdateVersion();

			// Set GUI accordingly

			await HandleClientUpToDate();
		}

		public async Task forceUpdateBtn_Click(object sender, EventArgs e) {
			// Set up installation directory
			await CreateGameInstallationDirectoryIfNeeded();

			// Download manifest file
			await DownloadManifest();

			// Download patch notes
			await DownloadPatchNotes();

			// Disable both buttons while first force initialization is done

			m_gui.ForceUpdateButton_SetVisible(false);
			m_gui.PlayButton_SetVisible(false);

			// Forcing the update skips the version comparison and reinstalls whatever the package
			// URL serves.
			await updateBtn_Click(sender, e);
		}

		/// <summary>
		/// Checks for updates.
		/// </summary>
		/// 
		public async Task checkForUpdatesBtn_Click(object sender, EventArgs e) {

				// Set up installation directory
				Console.WriteLine("Create directory...");
				await CreateGameInstallationDirectoryIfNeeded();

				// Download manifest file
				Console.WriteLine("Download manifest...");
				await DownloadManifest();

				// Download patch notes
				Console.WriteLine("Download patchnotes...");
				await DownloadPatchNotes();

				// Check for up to date and set label, set update button, set patch notes, set play button
				bool isLauncherUpToDate = await IsLauncherUpToDate();
				bool isClientUpToDate = await IsClientUpToDate();

				// Must be after calling both IsLauncherUpToDate and IsClientUpToDate since they compare versions
				await UpdatePatchNotesBox();

				Console.WriteLine("Handle up to date / not up to date...");
				// The launcher check wins. The client state is ignored while the launcher is
				// outdated.
				if (!isLauncherUpToDate) {
					// Case 1: Launcher not up to date
					// Output: Launcher outdated, patch notes
					Console.WriteLine("Launcher outdated!");
					await HandleLauncherOutdated();
				} else if (isClientUpToDate) {
					// Case 2: Launcher up to date, client up to date
					// Output: Everything is up to date!, patch notes, play button
					Console.WriteLine("Up to date!");
					await HandleClientUpToDate();
				} else {
					// Case 3: Launcher up to date, client not up to date
					// Output: Not up to date, update button, patch notes
					Console.WriteLine("Not up to date!");
					await HandleClientOutdated();
				}

		}

		public void browseBtn_Click(object sender, EventArgs e) {
			m_platformLogic.browseBtn_Click(sender, e);
		}

		public void confirmBtn_Click(object sender, EventArgs e) {
			m_platformLogic.confirmBtn_Click(sender, e);
			// The update check is offered only after a location has been confirmed.
			m_gui.CheckForUpdatesButton_SetVisible(true);
			m_gui.ConfirmInstallationLocationButton_SetVisible(false);
		}

		// Methods --

		public void ChangeInstallationDirectory(string newDirectory) {
			InstallationDirectoryPath = newDirectory;

			// Windows starts the game's exe, OSX its app bundle
			m_launchPath = InstallationDirectoryPath + (m_platform == Platform.OSX ? "SkyKnights.app/Contents/MacOS/SkyKnights" : "/Game/SkyKnights.exe");

		}

		private async Task HandleLauncherOutdated() {
			// Launcher outdated
			string message = "Launcher update required. Your launcher version: " + LauncherVersion + ". Please download version " + m_launcherVersionInManifest + " from www.game-studio.example";
			
			// This must match the marker returned by GetManifestVersion exactly.
			if ( m_launcherVersionInManifest == "MANIFEST-ERROR" ) {
				message = "There was a problem parsing the version manifest file. Try downloading a new version of the launcher from www.game-studio.example";
			}
			
			await m_gui.InvokeHandleLauncherOutdated(message);
			
		}
		
		private async Task HandleClientOutdated() {
			string message = "Client update required. Click the update button! Your version: " + GameVersion + ". Latest version available is: " + m_clientVersionInManifest;
			await m_gui.InvokeHandleClientOutdated(message);
		}
		
		private async Task HandleClientUpToDate() {
			await m_gui.InvokeHandleClientUpToDate();
		}
		
		private async Task UpdatePatchNotesBox() {
			// Print version in richtextbox
			string patchNotesPath = InstallationDirectoryPath + "PatchNotes.txt";
			string text = "";
			try {
				text = File.ReadAllText(patchNotesPath);
			} catch (FileNotFoundException e) {
				// Only a missing file is rewrapped, with the original exception kept as inner. A
				// missing directory propagates unchanged.
				throw new FileNotFoundException("[PatchNotes.txt not in directory]", e);
			}

			await m_gui.InvokePatchNotesSetup(true, text);
		}
		
		private async Task CreateGameInstallationDirectoryIfNeeded() {
			// If directory does not exist, create it!
			await Task.Factory.StartNew( () => {
				if (!Directory.Exists(InstallationDirectoryPath)) {
					// CreateDirectory also creates any missing parent directories.
					Directory.CreateDirectory(InstallationDirectoryPath);
				}
			} );
		}
		
		private async Task DownloadManifest() {
			// A new client is used per download and disposed afterwards. The target file is
			// overwritten if it exists.
			using (WebClient webClient = new WebClient()) {
				webClient.DownloadProgressChanged += ProgressChanged;
				
				await webClient.DownloadFileTaskAsync(new Uri(m_manifestUrl), InstallationDirectoryPath + "Manifest.txt");
				
			}
		}
		
		private async Task DownloadPatchNotes() {
			using (WebClient webClient = new WebClient()) {
				webClient.DownloadProgressChanged += ProgressChanged;
				
				await webClient.DownloadFileTaskAsync(new Uri(m_patchNotesUrl), InstallationDirectoryPath + "PatchNotes.txt");
				
			}
		}
		
		private async Task DownloadPackage() {
			using (WebClient webClient = new WebClient()) {
				webClient.DownloadProgressChanged += ProgressChanged;
				
				await webClient.DownloadFileTaskAsync(new Uri(m_packageUrl), InstallationDirectoryPath + "SkyKnights.zip");
				
			}
		}
		
		private Task<bool> IsLauncherUpToDate() {
			// The manifest is read on a pool thread. The field it sets is read later, after the
			// await has completed.
			return Task.Factory.StartNew(() => {
				m_launcherVersionInManifest = GetManifestVersion(0);
				if ( String.Equals(LauncherVersion, m_launcherVersionInManifest) ) {
					return true;
				}
				return false;
			}); 
		}
		
		private Task<bool> IsClientUpToDate() {
			return Task.Factory.StartNew(() => {
				m_clientVersionInManifest = GetManifestVersion(1);
				
				// Easy to check locally if the game exists in the current directory and if localversion exists.
				if ( !Directory.Exists(InstallationDirectoryPath + "Game") ) {
					GameVersion = "None";
					return false;
				}
				
				if ( String.Equals(GameVersion, m_clientVersionInManifest) ) {
					return true;
				}
				return false;
			}); 
			
		}
		
		/// <summary>
		/// All three downloads drive the same bar, so it restarts from 0 to 100 for each file.
		/// </summary>
		private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
			// Update download bar
			m_gui.InvokeProgressBarChange(e.ProgressPercentage);
			
		}

		// Supporting section nr 0 or 1 with manifest
		private string GetManifestVersion(int section) {
			// Every file name is appended to InstallationDirectoryPath without a separator, so the
			// path must end with one, e.g. "C:/Games/" + "Manifest.txt" gives
			// "C:/Games/Manifest.txt".
			string manifestPath = InstallationDirectoryPath + "Manifest.txt";
			
			try {
				// Returns 3 things if OK: MANIFEST, EXECUTABLE, CLIENT
				// Refer to server logic for more infor
				string text = File.ReadAllText(manifestPath);
				string[] sections = text.Split('\n');
				
				if ( sections.Length >= 2 ) {
					
					string version = sections[section];
					// After splitting on '\n', only a trailing '\r' from CRLF can remain. For
					// example, "2.0.10\r\n1.4\r\n" splits to "2.0.10\r", "1.4\r" and "", so
					// section 0 becomes "2.0.10".
					version = version.Replace("\r\n", "").Replace("\r", "").Replace("\n", "");
					
					return version;
				}
				// A manifest with fewer than two lines yields this marker. It never equals a real
				// version, so the launcher counts as outdated, and HandleLauncherOutdated shows
				// the parse error text.
				return "MANIFEST-ERROR";
			
			} catch (FileNotFoundException e) {
				throw new FileNotFoundException("[Manifest.txt not downloaded or file corrupt!]", e);
			}
		}
		
		private async Task DeleteInstallation() {
			await Task.Factory.StartNew( () => {
				// Delete previously installed content
				if (Directory.Exists(InstallationDirectoryPath + "Game")) {
					Directory.Delete(InstallationDirectoryPath + "Game", true);
				}
			} );
		}
		
		private async Task UnzipPackage() {
			await Task.Factory.StartNew( () => {
				string zipPath = InstallationDirectoryPath + "SkyKnights.zip";
				string extractPath = InstallationDirectoryPath;

				if (m_platform == Platform.Windows)
				{
					ExtractFileToDirectory(zipPath, extractPath);
				}
				else
				{
					ExtractFileToDirectory (zipPath, extractPath);
				}
			} );
		}

		/// <summary>
		/// Extracts the file to directory.
		/// </summary>
		/// <param name="zipFileName">Zip file name.</param>
		/// <param name="outputDirectory">Output directory.</param>
		private void ExtractFileToDirectory(string zipFileName, string outputDirectory)
		{
			using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(zipFileName)) {
				System.IO.Directory.CreateDirectory(outputDirectory);
				// Existing files in the installation directory are overwritten without prompting.
				zip.ExtractAll(outputDirectory, ExtractExistingFileAction.OverwriteSilently);
			}
		}
		
		private async Task DeletePackageAndUpdateVersion() {
			await Task.Factory.StartNew( () => {
				// Clean up, delete package
				if (File.Exists(InstallationDirectoryPath + "SkyKnights.zip")) {
					File.Delete(InstallationDirectoryPath + "SkyKnights.zip");
				} 
				
				// Delete package (Mac version)
				if (File.Exists(InstallationDirectoryPath + "SkyKnights_Mac.zip")) {
					File.Delete(InstallationDirectoryPath + "SkyKnights_Mac.zip");
				} 

				// Save which version we have locally
				
				if (File.Exists(InstallationDirectoryPath + "Manifest.txt")) {
					// The version is read from the manifest downloaded during the check, so it
					// must happen before the delete. Deleting the manifest forces the next check
					// to download a fresh one.
					GameVersion = GetManifestVersion(1);
					File.Delete(InstallationDirectoryPath + "Manifest.txt");
				}
				
			} );
		}

	}
}
