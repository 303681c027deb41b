/*
 * Build target, update server and server type choices, one member each.
 */
namespace TUI
{
public enum MagicBuildTarget
{
	StandaloneWindows
}

public enum MagicUpdateServer
{
	DEV
}

public enum ServerType
{
	DEV
}
}
