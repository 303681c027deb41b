/*
 * Looks up display strings in a table that is filled lazily from XML text assets. English is read
 * first, and a chosen language then overwrites the keys it defines. Calling Load replaces the
 * whole table.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace B
{
/// <summary>
/// Strings from Resources/Strings/&lt;language&gt;.xml (&lt;Strings&gt;&lt;String key="..."&gt;text&lt;/String&gt;...),
/// over the English ones.
/// </summary>
public static class Localizer
{
	/// <summary>
	/// Stays null until the first Get or Load; a Get before any Load fills it with English only.
	/// </summary>
	private static Dictionary<string, string> strings;

	/// <summary>The string, or the key itself when it is missing.</summary>
	public static string Get(string key)
	{
		return Get(key, key);
	}

	public static string Get(string key, string fallback)
	{
		string text;
		if (strings == null)
		{
			Load(null);
		}
		// A null key returns the fallback without a lookup, since a Dictionary cannot be searched
		// with a null key.
		return key != null && strings.TryGetValue(key, out text) ? text : fallback;
	}

	internal static void Load(string language)
	{
		strings = new Dictionary<string, string>();
		// English is read first so that translated keys overwrite it while untranslated ones keep
		// their English text.
		Read("en");
		if (!string.IsNullOrEmpty(language) && language != "en")
		{
			Read(language);
		}
	}

	private static void Read(string language)
	{
		TextAsset asset = Resources.Load("Strings/" + language) as TextAsset;
		if (asset == null)
		{
			// A missing asset is skipped silently, and the table may end up empty.
			return;
		}
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(asset.text);
		foreach (XmlNode node in doc.DocumentElement.ChildNodes)
		{
			XmlElement e = node as XmlElement;
			// Comments and other non-element nodes are skipped.
			if (e != null)
			{
				// When a key appears twice, the later entry wins.
				strings[e.GetAttribute("key")] = e.InnerText;
			}
		}
	}
}
}
