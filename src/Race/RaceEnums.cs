/// <summary>Weather of a race, the config's int (default 3); the server keys rankings by it.</summary>
public enum Weather
{
}

public delegate bool InitWorldCallback();
