namespace C
{
/// <summary>
/// Raised after a sync loaded a profile property; kb names which one.
/// </summary>
public class DressChangedEvent
{
	public Property kb;
}
}
