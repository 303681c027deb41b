namespace C
{
// Raised after a sync loaded a profile property; kb names which one.
public class DressChangedEvent
{
	public Property kb;
}
}
