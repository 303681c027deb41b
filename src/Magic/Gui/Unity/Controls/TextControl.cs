/*
 * Adds text, a copied style and font attributes to a control. Its text is looked up by the key
 * layout.id, with the XML label as fallback, and the font is resized to the root's scale on every
 * layout pass.
 */
using System;
using System.Xml;
using B;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
/// <summary>A control with a text, a style and font attributes. Its text key is "&lt;layout&gt;.&lt;id&gt;".</summary>
public class TextControl : Control
{
	public GUIStyle Style;
	public string FontWeight;
	public string FontStyleName;
	public string FontFamily;
	public int FontSize;
	private string text;

	protected TextControl(XmlNode node, string style) : base(node)
	{
		// A copy, so changes to this control's style do not reach the shared skin.
		Style = GuiHelper.CopyStyle(style);
		// Without a node the text is null and FontSize is 0.
		if (node == null)
		{
			return;
		}
		string fallback;
		GuiReader.ReadAttribute(node, "label", out fallback, string.Empty);
		text = Localizer.Get(GetKey(), fallback);
		GuiReader.ReadAttribute(node, "fontSize", out FontSize, 12);
		GuiReader.ReadAttribute(node, "fontWeight", out FontWeight, "normal");
		GuiReader.ReadAttribute(node, "fontStyle", out FontStyleName, "normal");
		GuiReader.ReadAttribute(node, "fontFamily", out FontFamily, "Ubuntu");
		Style.fontStyle = GuiHelper.GetFontStyle(FontWeight, FontStyleName);
	}

	public TextControl(TextControl source) : base(source)
	{
		Style = new GUIStyle(source.Style);
		FontWeight = source.FontWeight;
		FontStyleName = source.FontStyleName;
		FontFamily = source.FontFamily;
		FontSize = source.FontSize;
		text = source.text;
	}

	public string GetKey()
	{
		return LayoutName + "." + GetId();
	}

	public string GetText()
	{
		return text;
	}

	public void SetText(string value)
	{
		text = value;
	}

	public void SetFontStyle(FontStyle style)
	{
		Style.fontStyle = style;
	}

	protected override void ApplyFontSize(int width, int height)
	{
		base.ApplyFontSize(width, height);
		Control root = GetRoot();
		float design = root.GetDesignRect().height;
		// Font size follows the root's screen-to-design height ratio, with 1 as the minimum:
		// FontSize 12, design 600 and screen 1200 give 24.
		int size = Math.Max(1, (int)Math.Round(FontSize * (design > 0f ? root.ScreenRect.height / design : 1f)));
		if (DebugLog.GetPlatform() != MagicPlatform.MOBILE)
		{
			Style.fontSize = size;
		}
		else
		{
			// On mobile a bitmap font of the exact size is loaded instead; Style.font is null when
			// no such resource exists.
			Style.font = GuiHelper.LoadFont(FontFamily, size, FontWeight, FontStyleName);
		}
	}
}
}
