/*
 * Serializes the dictionary by hand through IXmlSerializable: ReadXml and WriteXml handle only the
 * OnlineSaved attribute and the Item children, while XmlSerializer writes and reads the enclosing
 * element.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

/// <summary>
/// String map stored as &lt;XmlDictionary OnlineSaved="..."&gt;&lt;Item Key="" Value=""/&gt;...; ToString() is
/// that XML. OnlineSaved: false = local change not yet uploaded, null = unknown.
/// </summary>
public class XmlDictionary : Dictionary<string, string>, IXmlSerializable
{
	public bool? OnlineSaved;

	public XmlSchema GetSchema()
	{
		return null;
	}

	public void ReadXml(XmlReader reader)
	{
		reader.MoveToContent();
		string saved = reader.GetAttribute("OnlineSaved");
		// Example: "true" gives true, and a missing attribute gives null.
		OnlineSaved = saved == null ? null : XmlConvert.ToBoolean(saved);
		// An empty element has no end tag, so this is read before ReadStartElement, and the
		// ReadEndElement below is skipped for it.
		bool empty = reader.IsEmptyElement;
		reader.ReadStartElement();
		if (empty)
		{
			return;
		}
		while (reader.MoveToContent() == XmlNodeType.Element)
		{
			// A repeated Key keeps its last Value.
			this[reader.GetAttribute("Key")] = reader.GetAttribute("Value");
			// Skip moves past the whole Item, including any children.
			reader.Skip();
		}
		reader.ReadEndElement();
	}

	public void WriteXml(XmlWriter writer)
	{
		if (OnlineSaved.HasValue)
		{
			writer.WriteAttributeString("OnlineSaved", XmlConvert.ToString(OnlineSaved.Value));
		}
		foreach (KeyValuePair<string, string> pair in this)
		{
			writer.WriteStartElement("Item");
			writer.WriteAttributeString("Key", pair.Key);
			writer.WriteAttributeString("Value", pair.Value);
			writer.WriteEndElement();
		}
	}

	public override string ToString()
	{
		StringWriter text = new StringWriter();
		new XmlSerializer(typeof(XmlDictionary)).Serialize(text, this);
		return text.ToString();
	}
}
