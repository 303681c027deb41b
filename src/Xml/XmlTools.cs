using System;
using System.IO;
using System.Xml.Serialization;

public static class XmlTools
{
	/// <summary>Deserializes xml as type; returns fallback when it cannot be read (logged unless quiet).</summary>
	public static object LoadXmlFromString(string xml, Type type, bool quiet, object fallback)
	{
		try
		{
			return new XmlSerializer(type).Deserialize(new StringReader(xml));
		}
		catch (Exception e) when (e is InvalidOperationException || e is ArgumentNullException)
		{
			if (!quiet)
			{
				B.DebugLog.LogError("XmlTools: cannot read " + type.Name + ": " + e.Message);
			}
			return fallback;
		}
	}
}
