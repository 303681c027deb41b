using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Configuration sections, each read once with XmlSerializer from Resources/Config/&lt;name&gt;.xml, where
/// name is the section's XmlType name (else its class name); the root element has the same name.
/// </summary>
public static class ConfigApp
{
	private static readonly Dictionary<Type, XmlSection> sections = new Dictionary<Type, XmlSection>();

	/// <summary>The section, or null when no file holds it.</summary>
	public static T Get<T>() where T : XmlSection
	{
		XmlSection section;
		if (!sections.TryGetValue(typeof(T), out section))
		{
			XmlTypeAttribute type = (XmlTypeAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(XmlTypeAttribute));
			string name = type != null && !string.IsNullOrEmpty(type.TypeName) ? type.TypeName : typeof(T).Name;
			TextAsset asset = Resources.Load("Config/" + name) as TextAsset;
			if (asset != null)
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(asset.text);
				section = (XmlSection)new XmlSerializer(typeof(T), new XmlRootAttribute(name)).Deserialize(new XmlNodeReader(doc.DocumentElement));
			}
			sections[typeof(T)] = section;
		}
		return (T)section;
	}
}
