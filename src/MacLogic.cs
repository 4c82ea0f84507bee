namespace Launcher
{
	// Platform logic for OSX (and Unix): the same as on Windows so far
	internal class MacLogic : WindowsLogic
	{
		public MacLogic(LauncherLogic logic) : base(logic) {
		}
	}
}
