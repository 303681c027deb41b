/*
 * Loads a named XML layout from Resources and turns it into a control tree. Each element is
 * created by the first control class whose static Create accepts it, and its element children are
 * then built recursively. Control.Reading is set before building, so every constructor records the
 * layout name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using B;
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace Magic.Gui.Unity.Reader
{
/// <summary>
/// Reads layouts from Resources/Gui/&lt;name&gt;.xml (MXML-like: mx:Application, mx:Canvas, mx:Button...)
/// by asking every control class's static Create(XmlNode).
/// </summary>
public static class GuiReader
{
	private static List<Func<XmlNode, Control>> makers;

	public static Control Read(string name)
	{
		TextAsset asset = Resources.Load("Gui/" + name) as TextAsset;
		if (asset == null)
		{
			DebugLog.LogWarning(LogCat.GUI, "Layout '" + name + "' not found");
			return null;
		}
		XmlDocument doc = new XmlDocument();
		// Malformed XML throws XmlException here; only a missing asset returns null.
		doc.LoadXml(asset.text);
		Control.Reading = name;
		return Build(doc.DocumentElement);
	}

	private static Control Build(XmlNode node)
	{
		if (makers == null)
		{
			makers = new List<Func<XmlNode, Control>>();
			foreach (Type t in typeof(Control).Assembly.GetTypes())
			{
				// A maker must be a type assignable to Control with a public static
				// Create(XmlNode) declared on it and returning exactly Control; the list is built
				// once and kept.
				MethodInfo create = typeof(Control).IsAssignableFrom(t) ? t.GetMethod("Create", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly, null, new[] { typeof(XmlNode) }, null) : null;
				if (create != null && create.ReturnType == typeof(Control))
				{
					makers.Add((Func<XmlNode, Control>)Delegate.CreateDelegate(typeof(Func<XmlNode, Control>), create));
				}
			}
		}
		Control control = null;
		foreach (Func<XmlNode, Control> make in makers)
		{
			// The first non-null result wins, in GetTypes order.
			if ((control = make(node)) != null)
			{
				break;
			}
		}
		if (control != null)
		{
			foreach (XmlNode child in node.ChildNodes)
			{
				// Text and comment nodes are skipped; an element no maker accepts is dropped with
				// its whole subtree.
				Control c = child is XmlElement ? Build(child) : null;
				if (c != null)
				{
					control.AddChild(c);
				}
			}
		}
		return control;
	}

	/// <summary>Reads an attribute; false (and the default) when it is absent.</summary>
	public static bool ReadAttribute<T>(XmlNode node, string name, out T value, T fallback)
	{
		value = fallback;
		XmlAttribute attribute = node.Attributes != null ? node.Attributes[name] : null;
		if (attribute == null)
		{
			return false;
		}
		try
		{
			// A value that fails to convert keeps the fallback, but the call still returns true;
			// "yes" for a bool is one such case. Other conversion exceptions are not caught.
			value = (T)Convert.ChangeType(attribute.Value, typeof(T), CultureInfo.InvariantCulture);
		}
		catch (FormatException)
		{
		}
		return true;
	}

	/// <summary>A property of a named style; no styles are shipped, so it is always empty.</summary>
	public static void GetStyleProperty(string style, string property, out string value)
	{
		value = string.Empty;
	}
}
}
