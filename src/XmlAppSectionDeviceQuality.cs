using System.Collections.Generic;

/// <summary>Graphics quality per device model, else per CPU and screen (0 = LOW_GPU_CPU, 1 = LOW_GPU, 2 = NORMAL).</summary>
public class XmlAppSectionDeviceQuality : XmlSection
{
	public List<XmlAppQualityByDevice> Devices = new List<XmlAppQualityByDevice>();
	public List<XmlAppQualityBySpecs> Specs = new List<XmlAppQualityBySpecs>();

	public XmlAppQualityByDevice GetQualityByDevice(string model)
	{
		return Devices.Find(d => d.Model == model);
	}

	/// <summary>First entry whose set fields match: same CPU type, frequency and screen at most the given maxima.</summary>
	public XmlAppQualityBySpecs GetQualityBySpecs(string cpu, int freq, int width, int height)
	{
		return Specs.Find(s => (string.IsNullOrEmpty(s.Cpu) || s.Cpu == cpu) && (s.MaxCpuFreq == 0 || freq <= s.MaxCpuFreq) && (s.MaxWidth == 0 || width <= s.MaxWidth) && (s.MaxHeight == 0 || height <= s.MaxHeight));
	}
}

public class XmlAppQualityByDevice
{
	public string Model;
	public int Quality;
}

public class XmlAppQualityBySpecs
{
	public string Cpu;
	public int MaxCpuFreq;
	public int MaxWidth;
	public int MaxHeight;
	public int Quality;
}
