/// <summary>Escape/back, sent to the layouts of the open states.</summary>
public class KeyDownEvent
{
}

/// <summary>Return/confirm, sent to the layouts of the open states.</summary>
public class MouseDownEvent
{
}

public enum MagicPlatform
{
	STANDALONE,
	MOBILE,
	WEBPLAYER
}

/// <summary>Log categories; the index into XmlProjectSectionApplication.GsLogCategories.</summary>
public enum LogCat
{
	GUI,
	PHYSICS,
	DIGA,
	TRACKACTIVATION,
	GA
}
