/*
 * Names the two platforms the launcher distinguishes.
 */
namespace Launcher
{
	internal enum Platform { Windows, OSX }
}
