using System;
using System.IO;
using System.Xml.Serialization;

/// <summary>
/// One competition of the activation calendar; dates are stored in UTC.
/// </summary>
public class XmlTrackActivatorEntry
{
	[XmlAttribute]
	public int Id;

	[XmlAttribute]
	public int TrackId;

	[XmlAttribute]
	public bool IsQualifier;

	[XmlAttribute]
	public bool IsEnabled;

	[XmlAttribute]
	public DateTime StartDate;

	[XmlAttribute]
	public DateTime EndDate;

	[XmlAttribute]
	public int QualificationThreshold;

	public DateTime LocalStartDate
	{
		get
		{
			return StartDate.ToLocalTime();
		}
	}

	public DateTime LocalEndDate
	{
		get
		{
			return EndDate.ToLocalTime();
		}
	}
}

[XmlRoot("TrackActivators")]
public class XmlTrackActivators
{
	[XmlElement("Track")]
	public XmlTrackActivatorEntry[] Tracks = new XmlTrackActivatorEntry[0];
}

/// <summary>
/// The activation calendar as the server sent it (Encoded) and as last stored (Xml).
/// </summary>
public class XmlTrackActivation
{
	[XmlIgnore]
	public string Encoded;

	public string Xml;

	public bool HasXml
	{
		get
		{
			return !string.IsNullOrEmpty(Xml);
		}
	}

	public void UpdateXml()
	{
		if (Parse(Encoded) != null)
		{
			Xml = Encoded;
		}
	}

	public XmlTrackActivators GetDecoded()
	{
		return Parse(Xml) ?? new XmlTrackActivators();
	}

	private static XmlTrackActivators Parse(string xml)
	{
		if (string.IsNullOrEmpty(xml))
		{
			return null;
		}
		try
		{
			return (XmlTrackActivators)new XmlSerializer(typeof(XmlTrackActivators)).Deserialize(new StringReader(xml));
		}
		catch (InvalidOperationException)
		{
			return null;
		}
	}
}
