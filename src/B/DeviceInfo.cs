using UnityEngine;

namespace B
{
/// <summary>
/// Device model, CPU type and CPU frequency ("" when unknown), and the description sent on registration.
/// </summary>
public static class DeviceInfo
{
	public static string GetModel()
	{
		return SystemInfo.deviceModel;
	}

	public static string GetProcessorType()
	{
		return SystemInfo.processorType;
	}

	public static string GetProcessorFrequency()
	{
		return string.Empty;
	}

	public static string GetDescription()
	{
		return GetModel() + ";" + GetProcessorType() + ";" + Application.platform;
	}
}
}
