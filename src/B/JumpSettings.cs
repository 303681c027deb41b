namespace B
{
/// <summary>Base of every GUI control; the type layouts are cast to before they are applied.</summary>
public class JumpSettings
{
}
}
