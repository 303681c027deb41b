// A profile property stored online as XML.
public enum Property
{
	APPEARANCE,
	CONTROLS
}
