using UnityEngine;

namespace B
{
/// <summary>
/// Device model, CPU type and CPU frequency ("" when unknown), and the description sent on registration.
/// </summary>
public static class DeviceInfo
{
	public static string B()
	{
		return SystemInfo.deviceModel;
	}

	public static string A()
	{
		return SystemInfo.processorType;
	}

	public static string a()
	{
		return string.Empty;
	}

	public static string b()
	{
		return B() + ";" + A() + ";" + Application.platform;
	}
}
}
