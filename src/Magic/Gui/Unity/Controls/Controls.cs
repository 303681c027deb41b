/*
 * Leaf control kinds, each recognised by one exact XML tag in its static Create, which returns
 * null for any other node so the reader can try the next kind. Each kind has a public copy
 * constructor for Clone, and its OnPressed draws into ScreenRect with immediate-mode GUI.
 */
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
		GUI.Label(ScreenRect, GetText(), Style);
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

	/// <summary>
	/// Hides Label.Create; the reader still finds both, because it looks only at methods declared
	/// on each type itself.
	/// </summary>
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
		GuiReader.ReadAttribute(node, "displayAsPassword", out password, false);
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
		// The field returns the edited text on each call, and storing it back at once keeps the
		// edit for the next draw; passwords show as '*'.
		SetText(password ? GUI.PasswordField(ScreenRect, GetText(), '*', Style) : GUI.TextField(ScreenRect, GetText(), Style));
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
		// The clone shares the same texture object.
		texture = source.texture;
	}

	public static Control Create(XmlNode node)
	{
		return node != null && node.Name == "mx:Image" ? new Image(node) : null;
	}

	public void SetTexture(Texture2D value)
	{
		texture = value;
	}

	public override void OnPressed()
	{
		base.OnPressed();
		// Texture stays null until SetTexture is called.
		GUI.DrawTexture(ScreenRect, texture);
	}
}

public class Slider : Control
{
	public float Value;
	public Action<Slider> OnChanged;
	private float minimum;
	private float maximum;

	private Slider(XmlNode node) : base(node)
	{
		GuiReader.ReadAttribute(node, "minimum", out minimum, 0f);
		GuiReader.ReadAttribute(node, "maximum", out maximum, 1f);
		// Range defaults to 0..1, and the value starts at the minimum.
		Value = minimum;
	}

	public Slider(Slider source) : base(source)
	{
		Value = source.Value;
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
		float value = GUI.HorizontalSlider(ScreenRect, Value, minimum, maximum);
		// OnChanged fires only when the drag changes the value, not on every draw.
		if (value != Value)
		{
			Value = value;
			if (OnChanged != null)
			{
				OnChanged(this);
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
		// Each click flips the state; selecting one button leaves other buttons unchanged.
		bool value = GUI.Toggle(ScreenRect, selected, GetText(), Style);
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
