/*
 * Runs the launcher logic end to end against a Python server script started per test on a free
 * local port, with storage and installation folders made fresh under the temp path. xUnit builds a
 * new instance for each test, so the constructor's setup and Dispose's cleanup wrap every test.
 * Assertions read what TestGUI recorded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Launcher.Tests
{
	// The jobs through LauncherLogic and the platform logic it picks, against the stand-in storage server
	public class LauncherTests : IDisposable
	{
		static readonly char s_separator = Path.DirectorySeparatorChar;
		string m_storage = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		/// <summary>
		/// Ends in a separator because the launcher appends file names to it directly.
		/// </summary>
		string m_installation = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + s_separator;
		Process m_server;
		TestGUI m_gui = new TestGUI();
		LauncherLogic m_logic;

		public LauncherTests() {
			Directory.CreateDirectory(m_storage);
			File.WriteAllText(Path.Combine(m_storage, "Manifest.txt"), "2.0.10\n1.0.0\n");
			File.WriteAllText(Path.Combine(m_storage, "PatchNotes.txt"), "Notes");
			// Port 0 makes the system pick a free port, which is released and passed to the
			// server.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint) listener.LocalEndpoint).Port;
			listener.Stop();
			string server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/server.py");
			m_server = Process.Start(new ProcessStartInfo("python3", server + " " + port + " " + m_storage) { UseShellExecute = false, RedirectStandardOutput = true });
			// No request is sent before the server reports ready.
			Assert.Equal("ready", m_server.StandardOutput.ReadLine());
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
			m_logic = NewLogic(m_gui);
		}

		public void Dispose() {
			m_server.Kill();
			// Removes the saved folder so one test's Confirm does not change the default seen by
			// others.
			File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installdir.txt"));
			Directory.Delete(m_storage, true);
			if (Directory.Exists(m_installation)) {
				Directory.Delete(m_installation, true);
			}
		}

		LauncherLogic NewLogic(TestGUI gui) {
			LauncherLogic logic = new LauncherLogic(gui);
			logic.ChangeInstallationDirectory(m_installation);
			return logic;
		}

		[Fact]
		public void StartShowsFolderAndVersionAndExitEndsIt() {
			string texts = null;
			// The form gets its own thread and message loop; once shown it records every control's
			// text and clicks Exit, which must end Application.Run within 30 seconds.
			Thread ui = new Thread(() => {
				LauncherForm form = new LauncherForm();
				form.Shown += (s, e) => {
					texts = string.Join("|", form.Controls.Cast<Control>().Select(c => c.Text));
					form.Controls.OfType<Button>().First(b => b.Text == "Exit").PerformClick();
				};
				Application.Run(form);
			});
			ui.Start();
			Assert.True(ui.Join(30000));
			// With no saved folder file the default folder shows; 2.0.10 comes from the version
			// label.
			Assert.Contains("Installation folder: " + Path.Combine(Environment.CurrentDirectory, "SkyKnights") + s_separator, texts);
			Assert.Contains("2.0.10", texts);
		}

		[Fact]
		public void BrowseAndConfirmChooseTheFolderForTheNextStart() {
			// Starting without the trailing separator shows that a successful browse adds it back.
			string folder = m_installation.TrimEnd(s_separator);
			Directory.CreateDirectory(folder);
			m_logic.InstallationDirectoryPath = folder;
			PressInDialog("Cancel");
			m_logic.browseBtn_Click(null, EventArgs.Empty);
			Assert.Equal(folder, m_logic.InstallationDirectoryPath);

			PressInDialog("OK");
			m_logic.browseBtn_Click(null, EventArgs.Empty);
			Assert.Equal(m_installation, m_logic.InstallationDirectoryPath);
			Assert.Equal(m_installation, m_gui.Directory);
			// Reflection checks that the private launch path moved into the new folder too.
			Assert.StartsWith(m_installation, (string) typeof(LauncherLogic).GetField("m_launchPath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_logic));

			// Confirm shows the check-for-updates button, hides itself and saves the folder for a
			// new logic.
			m_logic.confirmBtn_Click(null, EventArgs.Empty);
			Assert.True(m_gui.CheckForUpdates);
			Assert.False(m_gui.Confirm);
			Assert.Equal(m_installation, new LauncherLogic(new TestGUI()).InstallationDirectoryPath);
		}

		// Presses a button of the dialog that the test is about to open
		static void PressInDialog(string text) {
			// Polls every 100 ms over a copy of OpenForms for the button, then clicks it on its
			// own thread.
			new Thread(() => {
				Button button = null;
				while (button == null) {
					Thread.Sleep(100);
					button = Application.OpenForms.Cast<Form>().ToArray().SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(b => b.Text == text);
				}
				button.BeginInvoke((Action) button.PerformClick);
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Manifest lines are launcher then game version: 9.9.9 beats 2.0.10, one line fails to
		/// parse, no localversion reads None, 0.9.0 predates 1.0.0.
		/// </summary>
		[Theory]
		[InlineData("9.9.9\n1.0.0\n", null, "Launcher update required. Your launcher version: 2.0.10. Please download version 9.9.9 ")]
		[InlineData("2.0.10", null, "There was a problem parsing the version manifest file.")]
		[InlineData("2.0.10\n1.0.0\n", null, "Client update required. Click the update button! Your version: None. Latest version available is: 1.0.0")]
		[InlineData("2.0.10\n1.0.0\n", "0.9.0", "Your version: 0.9.0.")]
		public async Task CheckForUpdatesSaysWhatIsOutOfDate(string manifest, string installed, string status) {
			File.WriteAllText(Path.Combine(m_storage, "Manifest.txt"), manifest);
			if (installed != null) {
				// Also creates the installation folder, which the version write needs.
				Directory.CreateDirectory(m_installation + "Game");
				m_logic.GameVersion = installed;
			}
			await m_logic.checkForUpdatesBtn_Click(null, EventArgs.Empty);
			Assert.Contains(status, m_gui.Status);
			Assert.Equal("Notes", m_gui.PatchNotes);
		}

		[Fact]
		public async Task UpdateInstallsTheGameAndTheVersionSurvivesARestart() {
			Directory.CreateDirectory(m_installation + "Game");
			File.WriteAllText(m_installation + "Game/old.txt", "");
			await m_logic.checkForUpdatesBtn_Click(null, EventArgs.Empty);
			// Resetting makes the 100 below prove the update reported completion.
			m_gui.Progress = 0;
			await m_logic.updateBtn_Click(null, EventArgs.Empty);
			Assert.Equal(100, m_gui.Progress);
			Assert.True(File.Exists(m_installation + "SkyKnights.app/Contents/MacOS/SkyKnights"));
			Assert.False(File.Exists(m_installation + "Game/old.txt"));
			Assert.False(File.Exists(m_installation + "SkyKnights.zip"));
			Assert.False(File.Exists(m_installation + "Manifest.txt"));
			Assert.Equal("Everything is up to date!", m_gui.Status);

			// A fresh logic must read the saved version and find nothing to update.
			TestGUI restarted = new TestGUI();
			await NewLogic(restarted).checkForUpdatesBtn_Click(null, EventArgs.Empty);
			Assert.Equal("Everything is up to date!", restarted.Status);
		}

		[Fact]
		public async Task ForceUpdateInstallsIntoAnEmptyFolderAndPlayStartsTheGame() {
			await m_logic.forceUpdateBtn_Click(null, EventArgs.Empty);
			// Works without a prior check and hides its own button.
			Assert.False(m_gui.ForceUpdate);
			Assert.Equal("1.0.0", File.ReadAllText(m_installation + "localversion"));

			m_logic.playBtn_Click(null, EventArgs.Empty);
			// On Unix the platform logic is OSX's: Play starts the app bundle of the installation folder
			string started = m_installation + "SkyKnights.app/Contents/MacOS/started.txt";
			// Waits up to about ten seconds for the file the started game writes.
			for (int i = 0; i < 100 && !File.Exists(started); i++) {
				Thread.Sleep(100);
			}
			Assert.True(File.Exists(started));
		}
	}

	// Records what LauncherLogic shows
	class TestGUI : ILauncherGUI
	{
		/// <summary>
		/// Confirm and ForceUpdate start true, as the form shows those buttons at start.
		/// </summary>
		public string Directory, Status, PatchNotes;
		public bool CheckForUpdates, Confirm = true, ForceUpdate = true;
		public int Progress;

		public void ShowDebugMessage(string message) { }
		public void ChangeInstallationDirectory(string path) { Directory = path; }
		public void UpdateButton_SetVisible(bool visible) { }
		public void ForceUpdateButton_SetVisible(bool visible) { ForceUpdate = visible; }
		public void PlayButton_SetVisible(bool visible) { }
		public void CheckForUpdatesButton_SetVisible(bool visible) { CheckForUpdates = visible; }
		public void ConfirmInstallationLocationButton_SetVisible(bool visible) { Confirm = visible; }
		public Task InvokeHandleLauncherOutdated(string message) { return Show(message); }
		public Task InvokeHandleClientOutdated(string message) { return Show(message); }
		public Task InvokeHandleClientUpToDate() { return Show("Everything is up to date!"); }
		public Task InvokePatchNotesSetup(bool visible, string text) { PatchNotes = text; return Task.FromResult(0); }
		public void InvokeProgressBarChange(int percent) { Progress = percent; }

		Task Show(string status) {
			Status = status;
			return Task.FromResult(0);
		}
	}
}
