// A profile-like child of the track menu; its close continues a chosen mode like a login does.
public class ck : State
{
}
