using System;
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
public class Label : TextControl
{
	protected Label(XmlNode node, string style) : base(node, style)
	{
	}

	public Label(Label source) : base(source)
	{
	}

	public static Control Create(XmlNode node)
	{
		return node != null && node.Name == "mx:Label" ? new Label(node, "label") : null;
	}

	public override void OnPressed()
	{
		base.OnPressed();
		GUI.Label(OW, c(), oy);
	}
}

/// <summary>Multi-line text.</summary>
public class Text : Label
{
	private Text(XmlNode node) : base(node, "label")
	{
	}

	public Text(Text source) : base(source)
	{
	}

	public new static Control Create(XmlNode node)
	{
		return node != null && node.Name == "mx:Text" ? new Text(node) : null;
	}
}

public class TextInput : TextControl
{
	private bool password;

	private TextInput(XmlNode node) : base(node, "textfield")
	{
		GuiReader.A(node, "displayAsPassword", out password, false);
	}

	public TextInput(TextInput source) : base(source)
	{
		password = source.password;
	}

	public static Control Create(XmlNode node)
	{
		return node != null && node.Name == "mx:TextInput" ? new TextInput(node) : null;
	}

	public override void OnPressed()
	{
		base.OnPressed();
		A(password ? GUI.PasswordField(OW, c(), '*', oy) : GUI.TextField(OW, c(), oy));
	}
}

public class Image : Control
{
	private Texture2D texture;

	private Image(XmlNode node) : base(node)
	{
	}

	public Image(Image source) : base(source)
	{
		texture = source.texture;
	}

	public static Control Create(XmlNode node)
	{
		return node != null && node.Name == "mx:Image" ? new Image(node) : null;
	}

	public void A(Texture2D value)
	{
		texture = value;
	}

	public override void OnPressed()
	{
		base.OnPressed();
		GUI.DrawTexture(OW, texture);
	}
}

public class Slider : Control
{
	public float oo;
	public Action<Slider> oN;
	private float minimum;
	private float maximum;

	private Slider(XmlNode node) : base(node)
	{
		GuiReader.A(node, "minimum", out minimum, 0f);
		GuiReader.A(node, "maximum", out maximum, 1f);
		oo = minimum;
	}

	public Slider(Slider source) : base(source)
	{
		oo = source.oo;
		minimum = source.minimum;
		maximum = source.maximum;
	}

	public static Control Create(XmlNode node)
	{
		return node != null && node.Name == "mx:HSlider" ? new Slider(node) : null;
	}

	public override void OnPressed()
	{
		base.OnPressed();
		float value = GUI.HorizontalSlider(OW, oo, minimum, maximum);
		if (value != oo)
		{
			oo = value;
			if (oN != null)
			{
				oN(this);
			}
		}
	}
}

/// <summary>A toggle: each click flips it and calls OnChanged.</summary>
public class RadioButton : TextControl
{
	public Action<RadioButton> OnChanged;
	private bool selected;

	private RadioButton(XmlNode node) : base(node, "toggle")
	{
	}

	public RadioButton(RadioButton source) : base(source)
	{
		selected = source.selected;
	}

	public static Control Create(XmlNode node)
	{
		return node != null && node.Name == "mx:RadioButton" ? new RadioButton(node) : null;
	}

	public bool IsChecked()
	{
		return selected;
	}

	public override void OnPressed()
	{
		base.OnPressed();
		bool value = GUI.Toggle(OW, selected, c(), oy);
		if (value != selected)
		{
			selected = value;
			if (OnChanged != null)
			{
				OnChanged(this);
			}
		}
	}
}
}
