/*
 * Declares the window operations the launcher logic drives: plain setters for the folder and
 * button visibility, and task-returning calls for status, patch notes and progress.
 */
using System.Threading.Tasks;

namespace Launcher
{
	// What LauncherLogic asks of the main window
	internal interface ILauncherGUI
	{
		void ShowDebugMessage(string message);
		void ChangeInstallationDirectory(string path);
		void UpdateButton_SetVisible(bool visible);
		void ForceUpdateButton_SetVisible(bool visible);
		void PlayButton_SetVisible(bool visible);
		void CheckForUpdatesButton_SetVisible(bool visible);
		void ConfirmInstallationLocationButton_SetVisible(bool visible);
		/// <summary>
		/// In LauncherForm these tasks end once the window has applied the change.
		/// </summary>
		Task InvokeHandleLauncherOutdated(string message);
		Task InvokeHandleClientOutdated(string message);
		Task InvokeHandleClientUpToDate();
		Task InvokePatchNotesSetup(bool visible, string text);
		void InvokeProgressBarChange(int percent);
	}
}
