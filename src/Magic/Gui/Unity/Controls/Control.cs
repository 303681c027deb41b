using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using B;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
/// <summary>
/// A control of a layout tree. Positions are design units from the XML (x, y, width, height and
/// the left/right/top/bottom/horizontalCenter/verticalCenter anchors; bottom is where the bottom
/// edge lies, measured from the parent's top); OW is the screen rect of the last layout pass.
/// </summary>
public class Control : JumpSettings
{
	internal static string Reading;
	public Rect OW;
	public bool Ou;
	public string Op;
	public Action OP;
	public object OO;
	internal ControlNode Ow;
	internal string Ln;
	private string id = string.Empty;
	private float? x, y, width, height, left, right, top, bottom, centerX, centerY;
	private float defaultWidth, defaultHeight;
	private bool visible = true;
	private bool on = true;
	private bool pending = true;
	private Control parent;
	private readonly List<Control> children = new List<Control>();

	protected Control(XmlNode node)
	{
		Ln = Reading;
		if (node == null)
		{
			return;
		}
		GuiReader.A(node, "id", out id, string.Empty);
		GuiReader.A(node, "visible", out visible, true);
		GuiReader.A(node, "enabled", out on, true);
		x = Num(node, "x");
		y = Num(node, "y");
		width = Num(node, "width");
		height = Num(node, "height");
		left = Num(node, "left");
		right = Num(node, "right");
		top = Num(node, "top");
		bottom = Num(node, "bottom");
		centerX = Num(node, "horizontalCenter");
		centerY = Num(node, "verticalCenter");
	}

	public Control(Control source)
	{
		Ln = source.Ln;
		id = source.id;
		x = source.x;
		y = source.y;
		width = source.width;
		height = source.height;
		left = source.left;
		right = source.right;
		top = source.top;
		bottom = source.bottom;
		centerX = source.centerX;
		centerY = source.centerY;
		defaultWidth = source.defaultWidth;
		defaultHeight = source.defaultHeight;
		visible = source.visible;
		on = source.on;
		Op = source.Op;
		Ou = source.Ou;
		OW = source.OW;
	}

	private static float? Num(XmlNode node, string name)
	{
		string s;
		float v;
		return GuiReader.A(node, name, out s, null) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : (float?)null;
	}

	/// <summary>Visible.</summary>
	public bool OQ
	{
		get { return visible; }
		set { visible = value; }
	}

	public bool enabled
	{
		get { return on; }
		set { on = value; }
	}

	public bool d()
	{
		return on;
	}

	public void a(bool value)
	{
		on = value;
	}

	/// <summary>Size used when the XML gives none.</summary>
	public void a(float w, float h)
	{
		defaultWidth = w;
		defaultHeight = h;
	}

	public string f()
	{
		return id;
	}

	public Rect H()
	{
		return OW;
	}

	/// <summary>Design rect, in the parent's design units.</summary>
	public Rect L()
	{
		if (parent == null)
		{
			return new Rect(0f, 0f, width ?? Screen.width, height ?? Screen.height);
		}
		return Place(parent.L(), 1f, 1f);
	}

	private Rect Place(Rect p, float sx, float sy)
	{
		float w = left.HasValue && right.HasValue ? p.width - (left.Value + right.Value) * sx : (width ?? defaultWidth) * sx;
		float h = top.HasValue && bottom.HasValue ? (bottom.Value - top.Value) * sy : (height ?? defaultHeight) * sy;
		float px = left.HasValue ? p.x + left.Value * sx : right.HasValue ? p.xMax - right.Value * sx - w : centerX.HasValue ? p.x + (p.width - w) / 2f + centerX.Value * sx : p.x + (x ?? 0f) * sx;
		float py = top.HasValue ? p.y + top.Value * sy : bottom.HasValue ? p.y + bottom.Value * sy - h : centerY.HasValue ? p.y + (p.height - h) / 2f + centerY.Value * sy : p.y + (y ?? 0f) * sy;
		return new Rect(px, py, w, h);
	}

	public float? F()
	{
		return centerX;
	}

	public float? h()
	{
		return right;
	}

	public float? K()
	{
		return centerY;
	}

	public float? j()
	{
		return bottom;
	}

	public void c(float? value)
	{
		bottom = value;
	}

	/// <summary>Design width.</summary>
	public float? k()
	{
		return width;
	}

	/// <summary>Design height.</summary>
	public float? e()
	{
		return height;
	}

	/// <summary>Sets the design width and lays this control out again.</summary>
	public void d(float? value)
	{
		width = value;
		m();
	}

	/// <summary>Moves to screen x.</summary>
	public void D(float value)
	{
		ShiftX(value - OW.x);
	}

	/// <summary>Moves to screen y.</summary>
	public void d(float value)
	{
		ShiftY(value - OW.y);
	}

	public virtual void ShiftX(float offset)
	{
		OW.x += offset;
		foreach (Control c in children)
		{
			c.ShiftX(offset);
		}
	}

	public virtual void ShiftY(float offset)
	{
		OW.y += offset;
		foreach (Control c in children)
		{
			c.ShiftY(offset);
		}
	}

	public Control g()
	{
		return parent;
	}

	public Control I()
	{
		return parent == null ? this : parent.I();
	}

	/// <summary>The state that applied the tree.</summary>
	public ControlNode J()
	{
		return I().Ow;
	}

	public IEnumerable<Control> D()
	{
		return children;
	}

	public void A(Control child)
	{
		child.M();
		child.parent = this;
		children.Add(child);
	}

	public void M()
	{
		if (parent != null)
		{
			parent.children.Remove(this);
		}
		parent = null;
	}

	/// <summary>Clone of the same runtime type, with its children when deep.</summary>
	public Control B(bool deep)
	{
		Control copy = (Control)Activator.CreateInstance(GetType(), this);
		if (deep)
		{
			foreach (Control c in children)
			{
				copy.A(c.B(true));
			}
		}
		return copy;
	}

	public T GetControlById<T>(string name) where T : Control
	{
		if (id == name && this is T)
		{
			return (T)this;
		}
		foreach (Control c in children)
		{
			T found = c.GetControlById<T>(name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>Lays the tree out now for the current screen, then calls OP.</summary>
	public void A()
	{
		LayoutCanvas(Screen.width, Screen.height);
		if (OP != null)
		{
			OP();
		}
	}

	/// <summary>Lays this control and its children out again inside the parent's current rect.</summary>
	public void m()
	{
		LayoutCanvas(Screen.width, Screen.height);
	}

	/// <summary>Layout pending.</summary>
	public bool n()
	{
		return pending;
	}

	/// <summary>The mouse is over the control.</summary>
	public bool N()
	{
		return OQ && OW.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
	}

	protected virtual void LayoutCanvas(int w, int h)
	{
		if (parent == null)
		{
			OW = new Rect(0f, 0f, w, h);
		}
		else
		{
			Rect p = parent.L();
			OW = Place(parent.OW, Ou || p.width == 0f ? 1f : parent.OW.width / p.width, Ou || p.height == 0f ? 1f : parent.OW.height / p.height);
		}
		ApplyAspectRatio(w, h);
		ApplyFontSize(w, h);
		foreach (Control c in children)
		{
			c.LayoutCanvas(w, h);
		}
		pending = false;
	}

	protected virtual void ApplyAspectRatio(float w, float h)
	{
	}

	protected virtual void ApplyFontSize(int w, int h)
	{
	}

	/// <summary>Draws the control: called in OnGUI with GUI.enabled already set.</summary>
	public virtual void OnPressed()
	{
	}

	public virtual void BeginScroll()
	{
	}

	protected virtual void EndScroll()
	{
	}

	protected virtual void TryHandleKey(object evt, ref bool handled)
	{
	}

	internal void Draw(bool enabledAbove)
	{
		if (!visible)
		{
			return;
		}
		bool active = enabledAbove && on;
		GUI.enabled = active;
		OnPressed();
		BeginScroll();
		foreach (Control c in children.ToArray())
		{
			c.Draw(active);
		}
		EndScroll();
	}

	internal void Key(object evt, ref bool handled)
	{
		if (!visible)
		{
			return;
		}
		TryHandleKey(evt, ref handled);
		foreach (Control c in children.ToArray())
		{
			if (!handled)
			{
				c.Key(evt, ref handled);
			}
		}
	}

	public override string ToString()
	{
		return GetType().Name + " '" + id + "' " + OW;
	}
}
}
