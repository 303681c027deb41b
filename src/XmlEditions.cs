/*
 * XML shapes of the editions section: XmlAppSectionEditions holds the server addresses and the
 * Edition elements, and each edition lists its languages and Track elements. The XmlElement
 * attributes make every Track and Edition element deserialize as XmlGameTrack and XmlGameEdition,
 * although the lists are typed with the base classes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public enum Country
{
	UNKNOWN
}

public class XmlAppTrack
{
	[XmlAttribute]
	public string Name;

	[XmlAttribute]
	public int Id;
}

public class XmlGameTrack : XmlAppTrack
{
	[XmlAttribute]
	public string FlightCurve;

	[XmlAttribute]
	public int Kpoint;
}

public class XmlAppEdition
{
	[XmlAttribute]
	public string Id;

	[XmlAttribute]
	public string Culture;

	[XmlAttribute]
	public Country Country;

	[XmlArrayItem("Language")]
	public string[] Languages = new string[0];

	[XmlElement("Track", typeof(XmlGameTrack))]
	public List<XmlAppTrack> Tracks = new List<XmlAppTrack>();

	public List<XmlAppTrack> GetTracks()
	{
		return Tracks;
	}

	/// <summary>
	/// First track with that name, or null when none matches.
	/// </summary>
	public XmlAppTrack GetTrack(string name)
	{
		return Tracks.Find(t => t.Name == name);
	}
}

public class XmlGameEdition : XmlAppEdition
{
	[XmlAttribute]
	public bool OnlineMode;

	[XmlAttribute]
	public string CodeTrack;

	[XmlAttribute]
	public bool NormalLogin;
}

/// <summary>
/// The editions, the one this build runs (Current), and the addresses of the game server, the
/// chat server (host:port) and the ad-data server.
/// </summary>
public class XmlAppSectionEditions : XmlSection
{
	[XmlAttribute]
	public string Current;

	[XmlAttribute]
	public string GameServer;

	[XmlAttribute]
	public string ChatServer;

	[XmlAttribute]
	public string AdServer;

	[XmlAttribute]
	public string BundleId;

	[XmlElement("Edition", typeof(XmlGameEdition))]
	public List<XmlAppEdition> Editions = new List<XmlAppEdition>();

	/// <summary>
	/// First edition with that id, or null when none matches.
	/// </summary>
	public XmlAppEdition GetEdition(string id)
	{
		return Editions.Find(e => e.Id == id);
	}
}
