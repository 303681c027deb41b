/*
 * Turns commands into XML by reflection. Request writes the command name, an optional session and
 * each non-null public instance field. Reply parses the server's answer, sets Failed and Error
 * from its status, copies each child element whose name matches a public field back into that
 * field, and then calls OnReply. Write and Read recurse through simple values, lists, dictionaries
 * and the public fields of plain objects.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

/// <summary>
/// A server request: its public fields are the request, the reply fills the fields it names.
/// Request: <request command="name" session="key"><Field>..</Field></request>
/// Reply: <reply status="ok|refused|error"><Field>..</Field></reply>
/// </summary>
public abstract class CommandBase
{
	internal readonly State Owner;

	internal readonly string Name;

	/// <summary>
	/// Starts as failed, so a command that never receives an answer counts as failed.
	/// </summary>
	internal bool Failed = true;

	internal bool Error;

	internal string Message;

	protected CommandBase(State owner, string name)
	{
		Owner = owner;
		Name = name;
	}

	public bool HasFailed()
	{
		return Failed;
	}

	protected virtual void OnReply()
	{
	}

	internal string Request(string session)
	{
		XElement root = new XElement("request", new XAttribute("command", Name));
		if (session != null)
		{
			root.SetAttributeValue("session", session);
		}
		// Picks up the public fields of the concrete command. Null fields are left out, while
		// value-type fields are always written, for example an int of -1.
		foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			XElement element = Write(field.Name, field.GetValue(this));
			if (element != null)
			{
				root.Add(element);
			}
		}
		return root.ToString(SaveOptions.DisableFormatting);
	}

	internal void Reply(string xml, string transportError)
	{
		// Both flags start true. After a transport error they stay true, Message is unchanged and
		// OnReply is not called.
		Failed = true;
		Error = true;
		if (transportError != null)
		{
			return;
		}
		try
		{
			XElement root = XElement.Parse(xml);
			string status = (string)root.Attribute("status");
			// Example: status "refused" gives Failed true and Error false, and a missing status
			// gives both true.
			Failed = status != "ok";
			Error = status != "ok" && status != "refused";
			Message = (string)root.Element("Message");
			foreach (XElement element in root.Elements())
			{
				// Reply elements that match no public field are ignored.
				FieldInfo field = GetType().GetField(element.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
				if (field != null)
				{
					field.SetValue(this, Read(element, field.FieldType));
				}
			}
		}
		catch (Exception)
		{
			// A parse or conversion failure sets both flags and skips OnReply, while fields
			// already assigned before the failure keep their new values.
			Failed = Error = true;
			return;
		}
		OnReply();
	}

	private static bool IsSimple(Type type)
	{
		return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime) || type == typeof(decimal);
	}

	internal static XElement Write(string name, object value)
	{
		if (value == null)
		{
			return null;
		}
		XElement element = new XElement(name);
		Type type = value.GetType();
		if (value is DateTime)
		{
			// Dates are written in UTC in the round-trip "o" format; Read converts them back to
			// local time.
			element.Value = ((DateTime)value).ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
		}
		else if (IsSimple(type))
		{
			// Uses the invariant culture, so 1.5 is written as "1.5" whatever the device locale.
			element.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
		}
		else if (value is IEnumerable)
		{
			foreach (object item in (IEnumerable)value)
			{
				// A null item is written as an empty item element, so the positions of the other
				// items are kept.
				element.Add(Write("item", item) ?? new XElement("item"));
			}
		}
		else
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				XElement child = Write(field.Name, field.GetValue(value));
				if (child != null)
				{
					element.Add(child);
				}
			}
		}
		return element;
	}

	internal static object Read(XElement element, Type type)
	{
		if (type == typeof(string))
		{
			return element.Value;
		}
		if (type == typeof(DateTime))
		{
			// RoundtripKind keeps the UTC marker, so the conversion to local time is correct.
			return DateTime.Parse(element.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime();
		}
		if (type.IsEnum)
		{
			// Enum names are matched case-insensitively.
			return Enum.Parse(type, element.Value, true);
		}
		if (IsSimple(type))
		{
			return Convert.ChangeType(element.Value, type, CultureInfo.InvariantCulture);
		}
		// Non-simple types must have a parameterless constructor.
		object result = Activator.CreateInstance(type);
		if (result is IDictionary)
		{
			Type[] args = type.GetGenericArguments();
			foreach (XElement item in element.Elements())
			{
				// The key comes from the item's key attribute and is parsed with the same rules as
				// a value. For example, item key="3" becomes int key 3 in a Dictionary of int.
				object key = Read(new XElement("key", (string)item.Attribute("key")), args[0]);
				((IDictionary)result)[key] = Read(item, args[1]);
			}
		}
		else if (result is IList)
		{
			// Assumes a generic list with one type argument.
			Type itemType = type.GetGenericArguments()[0];
			foreach (XElement item in element.Elements())
			{
				((IList)result).Add(Read(item, itemType));
			}
		}
		else
		{
			foreach (XElement child in element.Elements())
			{
				// Child elements without a matching public field are skipped.
				FieldInfo field = type.GetField(child.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
				if (field != null)
				{
					field.SetValue(result, Read(child, field.FieldType));
				}
			}
		}
		return result;
	}
}
