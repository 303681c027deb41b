/// <summary>
/// A profile-like child of the track menu; its close continues a chosen mode like a login does.
/// </summary>
public class ck : State
{
}
