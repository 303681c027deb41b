/*
 * Static helpers the controls use to copy skin styles and to load textures and fonts from
 * Resources paths built from names, plus parsers for colours, font styles and border sizes.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>Styles, textures (Resources/Gui/Textures), fonts and colours for the controls.</summary>
public static class GuiHelper
{
	/// <summary>A copy of a skin style.</summary>
	public static GUIStyle CopyStyle(string name)
	{
		GUISkin skin = GUI.skin;
		// Only the four scrollbar names map to skin styles; any other name, "label" and
		// "textfield" included, gets a new default GUIStyle.
		GUIStyle s = name == "horizontalscrollbar" ? skin.horizontalScrollbar : name == "horizontalscrollbarthumb" ? skin.horizontalScrollbarThumb : name == "verticalscrollbar" ? skin.verticalScrollbar : name == "verticalscrollbarthumb" ? skin.verticalScrollbarThumb : null;
		return s != null ? new GUIStyle(s) : new GUIStyle();
	}

	/// <summary>Loads a texture. No 9-slice data is shipped, so borders stays empty.</summary>
	public static Texture2D LoadTexture(string name, Dictionary<string, string> borders)
	{
		return LoadTexture(name);
	}

	public static Texture2D LoadTexture(string name)
	{
		// Only the file name without its extension is kept: "ui/btn.png" loads "Gui/Textures/btn".
		return string.IsNullOrEmpty(name) ? null : Resources.Load("Gui/Textures/" + Path.GetFileNameWithoutExtension(name), typeof(Texture2D)) as Texture2D;
	}

	/// <summary>"#RRGGBB", "0xRRGGBB" or "#AARRGGBB".</summary>
	public static Color ParseColor(string text)
	{
		uint v;
		// Text must not be null. Every leading '#' is removed, then a case-sensitive "0x";
		// anything that then fails to parse as hex gives white.
		string hex = text.TrimStart('#');
		if (hex.StartsWith("0x"))
		{
			hex = hex.Substring(2);
		}
		if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v))
		{
			return Color.white;
		}
		// Alpha comes from the top byte only when there are more than six digits: "#80FF0000"
		// gives red 1, green 0, blue 0 and alpha 128/255.
		return new Color((v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f, hex.Length > 6 ? (v >> 24 & 255) / 255f : 1f);
	}

	public static FontStyle GetFontStyle(string weight, string style)
	{
		// Matches are exact and case-sensitive; any other value means not bold or not italic.
		bool bold = weight == "bold", italic = style == "italic";
		return bold && italic ? FontStyle.BoldAndItalic : bold ? FontStyle.Bold : italic ? FontStyle.Italic : FontStyle.Normal;
	}

	/// <summary>Bitmap font Resources/Gui/Fonts/&lt;family&gt;&lt;size&gt;[Bold][Italic].</summary>
	public static Font LoadFont(string family, int size, string weight, string style)
	{
		// Example: Ubuntu, 24, bold, normal loads "Gui/Fonts/Ubuntu24Bold".
		return Resources.Load("Gui/Fonts/" + family + size + (weight == "bold" ? "Bold" : "") + (style == "italic" ? "Italic" : ""), typeof(Font)) as Font;
	}

	/// <summary>Copies the "left/right/top/bottom" borders to the offset.</summary>
	public static void ApplyBorders(Dictionary<string, string> borders, Texture2D texture, RectOffset offset)
	{
		string s;
		int v;
		// Each side changes only when its key is present and parses as an int; texture is not
		// used.
		offset.left = borders.TryGetValue("left", out s) && int.TryParse(s, out v) ? v : offset.left;
		offset.right = borders.TryGetValue("right", out s) && int.TryParse(s, out v) ? v : offset.right;
		offset.top = borders.TryGetValue("top", out s) && int.TryParse(s, out v) ? v : offset.top;
		offset.bottom = borders.TryGetValue("bottom", out s) && int.TryParse(s, out v) ? v : offset.bottom;
	}
}
