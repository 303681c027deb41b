// Stand-in for the Unity 4 engine (not the engine): immediate-mode GUI that records what it draws and answers host clicks.
using System.Collections.Generic;

namespace UnityEngine
{
/// <summary>
/// Every control method draws nothing: in a Repaint pass it records its kind, absolute rect, text
/// and enabled flag in Engine.Drawn, and in input passes it tests the current event's mouse point.
/// Style arguments are ignored, unlike Unity, which renders with them.
/// </summary>
public static class GUI
{
	private static readonly Stack<KeyValuePair<Vector2, Rect>> scrolls = new Stack<KeyValuePair<Vector2, Rect>>();
	private static Vector2 offset;
	private static Rect clip;
	private static Rect focus;
	public static bool enabled { get; set; } = true;
	public static GUISkin skin { get; } = new GUISkin();

	internal static void Reset()
	{
		scrolls.Clear();
		offset = Vector2.zero;
		clip = new Rect(-1E6f, -1E6f, 2E6f, 2E6f);
		enabled = true;
	}

	private static Rect Abs(Rect r)
	{
		return new Rect(r.x + offset.x, r.y + offset.y, r.width, r.height);
	}

	private static bool Hit(Rect r, params EventType[] types)
	{
		Event e = Event.current;
		if (e == null || !enabled || System.Array.IndexOf(types, e.type) < 0 || !clip.Contains(e.mousePosition))
		{
			return false;
		}
		return Abs(r).Contains(e.mousePosition);
	}

	private static void Draw(string kind, Rect r, string text)
	{
		Rect a = Abs(r);
		if (Event.current != null && Event.current.type == EventType.Repaint && a.xMax > clip.x && a.x < clip.xMax && a.yMax > clip.y && a.y < clip.yMax)
		{
			Engine.Drawn.Add(new GuiEntry { Kind = kind, Rect = a, Text = text, Enabled = enabled });
		}
	}

	public static void Label(Rect position, string text, GUIStyle style)
	{
		Draw("Label", position, text);
	}

	public static void Box(Rect position, string text, GUIStyle style)
	{
		Draw("Box", position, text);
	}

	public static void DrawTexture(Rect position, Texture image)
	{
		Draw("Texture", position, image == null ? "" : image.name);
	}

	/// <summary>
	/// Any MouseUp inside the rect returns true even if the press began elsewhere, unlike Unity,
	/// which needs press and release on the same control; Toggle works the same way.
	/// </summary>
	public static bool Button(Rect position, GUIContent content, GUIStyle style)
	{
		Draw("Button", position, content.text);
		if (Hit(position, EventType.MouseDown, EventType.MouseUp))
		{
			bool up = Event.current.type == EventType.MouseUp;
			Event.current.Use();
			return up;
		}
		return false;
	}

	public static bool RepeatButton(Rect position, GUIContent content, GUIStyle style)
	{
		Draw("Button", position, content.text);
		return Hit(position, EventType.MouseDown) || Input.GetMouseButton(0) && !Input.GetMouseButtonDown(0) && Hit(position, EventType.Repaint);
	}

	public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
	{
		Draw("Toggle", position, (value ? "[x] " : "[ ] ") + text);
		if (Hit(position, EventType.MouseDown, EventType.MouseUp))
		{
			bool up = Event.current.type == EventType.MouseUp;
			Event.current.Use();
			return up ? !value : value;
		}
		return value;
	}

	public static string TextField(Rect position, string text, GUIStyle style)
	{
		return Edit("TextField", position, text ?? "", text);
	}

	public static string PasswordField(Rect position, string password, char maskChar, GUIStyle style)
	{
		return Edit("PasswordField", position, password ?? "", new string(maskChar, (password ?? "").Length));
	}

	/// <summary>
	/// Keys only add to or delete from the end of the text; there is no caret or selection as in
	/// Unity.
	/// </summary>
	private static string Edit(string kind, Rect position, string text, string shown)
	{
		Draw(kind, position, shown);
		Event e = Event.current;
		Rect a = Abs(position);
		if (e != null && e.type == EventType.MouseDown && enabled)
		{
			if (Hit(position, EventType.MouseDown))
			{
				focus = a;
				e.Use();
			}
			else if (focus.Equals(a))
			{
				focus = default;
			}
		}
		else if (e != null && e.type == EventType.KeyDown && enabled && focus.Equals(a))
		{
			if (e.keyCode == KeyCode.Backspace || e.character == '\b')
			{
				text = text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
				e.Use();
			}
			else if (e.character >= ' ')
			{
				text += e.character;
				e.Use();
			}
		}
		return text;
	}

	/// <summary>
	/// Only a MouseDown sets the value, to the clicked point; dragging does not, unlike Unity.
	/// </summary>
	public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
	{
		Draw("Slider", position, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		if (Hit(position, EventType.MouseDown))
		{
			Event.current.Use();
			return leftValue + (Event.current.mousePosition.x - Abs(position).x) / position.width * (rightValue - leftValue);
		}
		return value;
	}

	/// <summary>
	/// No scrollbars are drawn and no input scrolls the view; the position is only clamped, unlike
	/// Unity, where the user can scroll.
	/// </summary>
	public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
	{
		scrolls.Push(new KeyValuePair<Vector2, Rect>(offset, clip));
		Rect a = Abs(position);
		scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0f, Mathf.Max(0f, viewRect.width - position.width));
		scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, Mathf.Max(0f, viewRect.height - position.height));
		offset = new Vector2(a.x - scrollPosition.x, a.y - scrollPosition.y);
		clip = a;
		return scrollPosition;
	}

	public static void EndScrollView()
	{
		if (scrolls.Count > 0)
		{
			KeyValuePair<Vector2, Rect> s = scrolls.Pop();
			offset = s.Key;
			clip = s.Value;
		}
	}
}

public enum EventType
{
	MouseDown = 0,
	MouseUp = 1,
	KeyDown = 4,
	KeyUp = 5,
	Repaint = 7,
	Layout = 8,
	Used = 12
}

public sealed class Event
{
	public static Event current { get; internal set; }
	public EventType type { get; set; }
	public Vector2 mousePosition { get; set; }
	public KeyCode keyCode { get; set; }
	public char character { get; set; }

	public void Use()
	{
		type = EventType.Used;
	}
}

public enum TextAnchor
{
	MiddleLeft = 3,
	MiddleCenter,
	MiddleRight
}

public enum FontStyle
{
	Normal,
	Bold,
	Italic,
	BoldAndItalic
}

public class Font : Object
{
}

public class RectOffset
{
	public int left { get; set; }
	public int right { get; set; }
	public int top { get; set; }
	public int bottom { get; set; }

	internal RectOffset Copy()
	{
		return (RectOffset)MemberwiseClone();
	}
}

public class GUIStyleState
{
	public Texture2D background { get; set; }
	public Color textColor { get; set; } = Color.black;

	internal GUIStyleState Copy()
	{
		return (GUIStyleState)MemberwiseClone();
	}
}

public class GUIStyle
{
	public GUIStyleState normal { get; private set; } = new GUIStyleState();
	public GUIStyleState hover { get; private set; } = new GUIStyleState();
	public GUIStyleState active { get; private set; } = new GUIStyleState();
	public RectOffset border { get; private set; } = new RectOffset();
	public RectOffset padding { get; private set; } = new RectOffset();
	public RectOffset overflow { get; private set; } = new RectOffset();
	public TextAnchor alignment { get; set; }
	public FontStyle fontStyle { get; set; }
	public Font font { get; set; }
	public int fontSize { get; set; }
	public float fixedWidth { get; set; }
	public float fixedHeight { get; set; }

	public GUIStyle()
	{
	}

	public GUIStyle(GUIStyle other)
	{
		alignment = other.alignment;
		fontStyle = other.fontStyle;
		font = other.font;
		fontSize = other.fontSize;
		fixedWidth = other.fixedWidth;
		fixedHeight = other.fixedHeight;
		normal = other.normal.Copy();
		hover = other.hover.Copy();
		active = other.active.Copy();
		border = other.border.Copy();
		padding = other.padding.Copy();
		overflow = other.overflow.Copy();
	}
}

public sealed class GUISkin
{
	public GUIStyle horizontalScrollbar { get; set; } = new GUIStyle();
	public GUIStyle horizontalScrollbarThumb { get; set; } = new GUIStyle();
	public GUIStyle verticalScrollbar { get; set; } = new GUIStyle();
	public GUIStyle verticalScrollbarThumb { get; set; } = new GUIStyle();
}

public class GUIContent
{
	public string text { get; }

	public GUIContent(string text, string tooltip)
	{
		this.text = text;
	}
}

public class GUIElement : Behaviour
{
}

public sealed class GUITexture : GUIElement
{
	public Rect pixelInset { get; set; }
}
}
