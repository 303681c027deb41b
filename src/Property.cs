/// <summary>
/// A profile property stored online as XML.
/// </summary>
public enum Property
{
	APPEARANCE,
	CONTROLS
}
