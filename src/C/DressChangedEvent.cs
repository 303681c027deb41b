namespace C
{
/// <summary>
/// Raised after a sync loaded a profile property; ChangedProperty names which one.
/// </summary>
public class DressChangedEvent
{
	public Property ChangedProperty;
}
}
