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
	public GUIStyle oy;
	public string ox;
	public string oX;
	public string oW;
	public int ow;
	private string text;

	protected TextControl(XmlNode node, string style) : base(node)
	{
		oy = GuiHelper.A(style);
		if (node == null)
		{
			return;
		}
		string fallback;
		GuiReader.A(node, "label", out fallback, string.Empty);
		text = Localizer.a(E(), fallback);
		GuiReader.A(node, "fontSize", out ow, 12);
		GuiReader.A(node, "fontWeight", out ox, "normal");
		GuiReader.A(node, "fontStyle", out oX, "normal");
		GuiReader.A(node, "fontFamily", out oW, "Ubuntu");
		oy.fontStyle = GuiHelper.A(ox, oX);
	}

	public TextControl(TextControl source) : base(source)
	{
		oy = new GUIStyle(source.oy);
		ox = source.ox;
		oX = source.oX;
		oW = source.oW;
		ow = source.ow;
		text = source.text;
	}

	public string E()
	{
		return Ln + "." + f();
	}

	public string c()
	{
		return text;
	}

	public void A(string value)
	{
		text = value;
	}

	public void A(FontStyle style)
	{
		oy.fontStyle = style;
	}

	protected override void ApplyFontSize(int width, int height)
	{
		base.ApplyFontSize(width, height);
		Control root = I();
		float design = root.L().height;
		int size = Math.Max(1, (int)Math.Round(ow * (design > 0f ? root.OW.height / design : 1f)));
		if (DebugLog.d() != MagicPlatform.MOBILE)
		{
			oy.fontSize = size;
		}
		else
		{
			oy.font = GuiHelper.A(oW, size, ox, oX);
		}
	}
}
}
