namespace d
{
/// <summary>
/// The session of the last login; FacebookSession is the same class under its other name.
/// </summary>
public class LoginResult
{
	public string QJ;

	public string Qn;

	public string Qj;

	public string QP;

	public string Key;
}

public class FacebookSession : LoginResult
{
}
}
