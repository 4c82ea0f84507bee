/*
 * Builds the launcher window in code and creates a LauncherLogic with itself as the GUI, wiring
 * the button clicks to its handlers. The logic calls back through ILauncherGUI: the setters change
 * controls directly, while the Invoke methods marshal onto the UI thread, and most of them return
 * a task that ends when the change is applied.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Launcher
{
	// The main window
	internal class LauncherForm : Form, ILauncherGUI
	{
		LauncherLogic m_logic;

		/// <summary>
		/// Fixed pixel bounds stack the controls in one 540-wide column inside the 560×440 client
		/// area; patch notes stay hidden until the logic shows them.
		/// </summary>
		Label m_directoryLabel = new Label { Bounds = new Rectangle(10, 32, 540, 20) };
		Label m_statusLabel = new Label { Bounds = new Rectangle(10, 56, 540, 40) };
		RichTextBox m_patchNotesBox = new RichTextBox { Bounds = new Rectangle(10, 100, 540, 200), ReadOnly = true, Visible = false };
		ProgressBar m_progressBar = new ProgressBar { Bounds = new Rectangle(10, 306, 540, 20) };
		Button m_checkForUpdatesBtn;
		Button m_confirmBtn;
		Button m_updateBtn;
		Button m_forceUpdateBtn;
		Button m_playBtn;

		public LauncherForm() {
			ClientSize = new Size(560, 440);
			Controls.AddRange(new Control[] { m_directoryLabel, m_statusLabel, m_patchNotesBox, m_progressBar });
			m_logic = new LauncherLogic(this);
			Text = "Launcher " + m_logic.LauncherVersion;
			Controls.Add(new Label { Bounds = new Rectangle(10, 10, 540, 20), Text = "Launcher version: " + m_logic.LauncherVersion });

			AddButton("Browse...", 10, 334, m_logic.browseBtn_Click);
			m_confirmBtn = AddButton("Confirm installation location", 192, 334, m_logic.confirmBtn_Click);
			// Task-returning handlers are wrapped in async lambdas to fit EventHandler, so the
			// click returns to the message loop at the first await.
			m_checkForUpdatesBtn = AddButton("Check for updates", 374, 334, async (s, e) => await m_logic.checkForUpdatesBtn_Click(s, e));
			m_updateBtn = AddButton("Update", 10, 368, async (s, e) => await m_logic.updateBtn_Click(s, e));
			m_forceUpdateBtn = AddButton("Force update", 192, 368, async (s, e) => await m_logic.forceUpdateBtn_Click(s, e));
			m_playBtn = AddButton("Play", 374, 368, m_logic.playBtn_Click);
			AddButton("Greenlight", 10, 402, m_logic.greenlightBtn_Click);
			AddButton("Exit", 192, 402, m_logic.exitBtn_Click);
			// These three start hidden; Confirm and Force update start visible.
			m_checkForUpdatesBtn.Visible = m_updateBtn.Visible = m_playBtn.Visible = false;

			// Closing the window by any means, not only Exit, ends in the logic's Quit.
			FormClosed += (s, e) => m_logic.Quit();
		}

		/// <summary>
		/// Three columns at x 10, 192 and 374 with 176-wide buttons leave 6-pixel gaps.
		/// </summary>
		Button AddButton(string text, int x, int y, EventHandler click) {
			Button button = new Button { Text = text, Bounds = new Rectangle(x, y, 176, 28) };
			button.Click += click;
			Controls.Add(button);
			return button;
		}

		// Runs a change on the UI thread; the task ends when it is done
		Task OnUIThread(Action change) {
			// FromAsync completes the task after EndInvoke, so an exception thrown by the change
			// faults the returned task.
			return Task.Factory.FromAsync(BeginInvoke(change), result => EndInvoke(result));
		}

		public void ShowDebugMessage(string message) {
			Console.WriteLine(message);
		}

		public void ChangeInstallationDirectory(string path) {
			m_directoryLabel.Text = "Installation folder: " + path;
		}

		/// <summary>
		/// These setters touch controls directly, so callers must already be on the UI thread.
		/// </summary>
		public void UpdateButton_SetVisible(bool visible) {
			m_updateBtn.Visible = visible;
		}

		public void ForceUpdateButton_SetVisible(bool visible) {
			m_forceUpdateBtn.Visible = visible;
		}

		public void PlayButton_SetVisible(bool visible) {
			m_playBtn.Visible = visible;
		}

		public void CheckForUpdatesButton_SetVisible(bool visible) {
			m_checkForUpdatesBtn.Visible = visible;
		}

		public void ConfirmInstallationLocationButton_SetVisible(bool visible) {
			m_confirmBtn.Visible = visible;
		}

		public Task InvokeHandleLauncherOutdated(string message) {
			return OnUIThread(() => m_statusLabel.Text = message);
		}

		public Task InvokeHandleClientOutdated(string message) {
			return OnUIThread(() => {
				m_statusLabel.Text = message;
				m_updateBtn.Visible = true;
				m_playBtn.Visible = false;
			});
		}

		public Task InvokeHandleClientUpToDate() {
			return OnUIThread(() => {
				m_statusLabel.Text = "Everything is up to date!";
				m_playBtn.Visible = true;
				m_updateBtn.Visible = false;
			});
		}

		public Task InvokePatchNotesSetup(bool visible, string text) {
			return OnUIThread(() => {
				m_patchNotesBox.Visible = visible;
				m_patchNotesBox.Text = text;
			});
		}

		public void InvokeProgressBarChange(int percent) {
			// Queued with nothing to await; percent must lie in the bar's default 0 to 100 range.
			BeginInvoke((Action)(() => m_progressBar.Value = percent));
		}
	}
}
