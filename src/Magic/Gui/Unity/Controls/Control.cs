/*
 * Builds a tree of GUI controls from layout XML attributes and turns their design-unit positions
 * into screen rectangles. A layout pass runs top-down from a root that fills the screen. Each
 * child is placed inside its parent's current screen rect, scaled by the ratio of that rect to the
 * parent's design rect; then the size hooks run, then the children. Drawing and key handling walk
 * the same tree and skip invisible subtrees, and Clone rebuilds a subtree through each type's copy
 * constructor.
 */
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
/// edge lies, measured from the parent's top); ScreenRect is the screen rect of the last layout pass.
/// </summary>
public class Control : JumpSettings
{
	/// <summary>
	/// Layout name set by the reader just before it builds a tree. Each constructor copies it into
	/// LayoutName, so it must be set first or new controls keep the previous layout's name.
	/// </summary>
	internal static string Reading;
	public Rect ScreenRect;
	public bool Unscaled;
	public string Tooltip;
	public Action OnLayout;
	public object Tag;
	internal ControlNode Owner;
	internal string LayoutName;
	private string id = string.Empty;
	/// <summary>
	/// Null means the attribute was absent; Place picks its rule by which of these are set.
	/// </summary>
	private float? x, y, width, height, left, right, top, bottom, centerX, centerY;
	private float defaultWidth, defaultHeight;
	private bool visible = true;
	private bool isEnabled = true;
	/// <summary>
	/// True from construction, clones included, until this control's first layout pass finishes.
	/// </summary>
	private bool pending = true;
	private Control parent;
	private readonly List<Control> children = new List<Control>();

	protected Control(XmlNode node)
	{
		LayoutName = Reading;
		// Without a node the control keeps its defaults: empty id, visible, enabled and no
		// position attributes.
		if (node == null)
		{
			return;
		}
		GuiReader.ReadAttribute(node, "id", out id, string.Empty);
		GuiReader.ReadAttribute(node, "visible", out visible, true);
		GuiReader.ReadAttribute(node, "enabled", out isEnabled, true);
		x = ReadNumber(node, "x");
		y = ReadNumber(node, "y");
		width = ReadNumber(node, "width");
		height = ReadNumber(node, "height");
		left = ReadNumber(node, "left");
		right = ReadNumber(node, "right");
		top = ReadNumber(node, "top");
		bottom = ReadNumber(node, "bottom");
		centerX = ReadNumber(node, "horizontalCenter");
		centerY = ReadNumber(node, "verticalCenter");
	}

	/// <summary>
	/// Copy constructor that Clone reaches through Activator; parent, children, Owner, OnLayout and
	/// Tag are not copied.
	/// </summary>
	public Control(Control source)
	{
		LayoutName = source.LayoutName;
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
		isEnabled = source.isEnabled;
		Tooltip = source.Tooltip;
		Unscaled = source.Unscaled;
		ScreenRect = source.ScreenRect;
	}

	private static float? ReadNumber(XmlNode node, string name)
	{
		string s;
		float v;
		// Null when the attribute is absent or not a number; the invariant culture keeps "1.5"
		// readable whatever the device locale.
		return GuiReader.ReadAttribute(node, name, out s, null) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : null;
	}

	/// <summary>Visible.</summary>
	public bool Visible
	{
		get { return visible; }
		set { visible = value; }
	}

	public bool enabled
	{
		get { return isEnabled; }
		set { isEnabled = value; }
	}

	public bool IsEnabled()
	{
		return isEnabled;
	}

	public void SetEnabled(bool value)
	{
		isEnabled = value;
	}

	/// <summary>Size used when the XML gives none.</summary>
	public void SetDefaultSize(float w, float h)
	{
		defaultWidth = w;
		defaultHeight = h;
	}

	public string GetId()
	{
		return id;
	}

	public Rect GetRect()
	{
		return ScreenRect;
	}

	/// <summary>Design rect, in the parent's design units.</summary>
	public Rect GetDesignRect()
	{
		// A root uses its own width and height, or the screen size; any other control is placed
		// unscaled in its parent's design rect, recursively.
		if (parent == null)
		{
			return new Rect(0f, 0f, width ?? Screen.width, height ?? Screen.height);
		}
		return Place(parent.GetDesignRect(), 1f, 1f);
	}

	private Rect Place(Rect p, float sx, float sy)
	{
		// Left plus right stretches the width, and top plus bottom gives height bottom - top,
		// since both are measured from the parent's top. Otherwise the size is width or height,
		// falling back to the default size. Example: top 10 and bottom 50 give height 40.
		float w = left.HasValue && right.HasValue ? p.width - (left.Value + right.Value) * sx : (width ?? defaultWidth) * sx;
		float h = top.HasValue && bottom.HasValue ? (bottom.Value - top.Value) * sy : (height ?? defaultHeight) * sy;
		// Horizontal position tries left, then right, then horizontalCenter, then x. Example:
		// parent 0..800 and width 200: right 20 gives 580, horizontalCenter 0 gives 300.
		// Vertically, bottom alone gives bottom - h, so bottom 100 and height 40 give y 60.
		float px = left.HasValue ? p.x + left.Value * sx : right.HasValue ? p.xMax - right.Value * sx - w : centerX.HasValue ? p.x + (p.width - w) / 2f + centerX.Value * sx : p.x + (x ?? 0f) * sx;
		float py = top.HasValue ? p.y + top.Value * sy : bottom.HasValue ? p.y + bottom.Value * sy - h : centerY.HasValue ? p.y + (p.height - h) / 2f + centerY.Value * sy : p.y + (y ?? 0f) * sy;
		return new Rect(px, py, w, h);
	}

	public float? GetHorizontalCenter()
	{
		return centerX;
	}

	public float? GetRight()
	{
		return right;
	}

	public float? GetVerticalCenter()
	{
		return centerY;
	}

	public float? GetBottom()
	{
		return bottom;
	}

	public void SetBottom(float? value)
	{
		bottom = value;
	}

	/// <summary>Design width.</summary>
	public float? GetWidth()
	{
		return width;
	}

	/// <summary>Design height.</summary>
	public float? GetHeight()
	{
		return height;
	}

	/// <summary>Sets the design width and lays this control out again.</summary>
	public void SetWidth(float? value)
	{
		width = value;
		// Only this control and its children are laid out again, against the parent's rect as it
		// stands, and OnLayout is not called.
		RefreshLayout();
	}

	/// <summary>Moves to screen x.</summary>
	public void SetX(float value)
	{
		// Moves by the difference from the current screen x, so the whole subtree shifts; the next
		// layout pass overwrites it.
		ShiftX(value - ScreenRect.x);
	}

	/// <summary>Moves to screen y.</summary>
	public void SetY(float value)
	{
		ShiftY(value - ScreenRect.y);
	}

	public virtual void ShiftX(float offset)
	{
		ScreenRect.x += offset;
		foreach (Control c in children)
		{
			c.ShiftX(offset);
		}
	}

	public virtual void ShiftY(float offset)
	{
		ScreenRect.y += offset;
		foreach (Control c in children)
		{
			c.ShiftY(offset);
		}
	}

	public Control GetParent()
	{
		return parent;
	}

	public Control GetRoot()
	{
		return parent == null ? this : parent.GetRoot();
	}

	/// <summary>The state that applied the tree.</summary>
	public ControlNode GetOwner()
	{
		return GetRoot().Owner;
	}

	public IEnumerable<Control> GetChildren()
	{
		return children;
	}

	public void AddChild(Control child)
	{
		// Detaching first keeps a control in only one parent's children list.
		child.RemoveFromParent();
		child.parent = this;
		children.Add(child);
	}

	public void RemoveFromParent()
	{
		if (parent != null)
		{
			parent.children.Remove(this);
		}
		parent = null;
	}

	/// <summary>Clone of the same runtime type, with its children when deep.</summary>
	public Control Clone(bool deep)
	{
		// Needs a public constructor on the runtime type that accepts this instance, such as its
		// copy constructor; a shallow clone has no parent or children.
		Control copy = (Control)Activator.CreateInstance(GetType(), this);
		if (deep)
		{
			foreach (Control c in children)
			{
				copy.AddChild(c.Clone(true));
			}
		}
		return copy;
	}

	public T GetControlById<T>(string name) where T : Control
	{
		// Searches depth-first, self before children, and the first match wins; a control with the
		// id but the wrong type is passed over and its children are searched.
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

	/// <summary>Lays the tree out now for the current screen, then calls OnLayout.</summary>
	public void PerformLayout()
	{
		LayoutCanvas(Screen.width, Screen.height);
		if (OnLayout != null)
		{
			OnLayout();
		}
	}

	/// <summary>Lays this control and its children out again inside the parent's current rect.</summary>
	public void RefreshLayout()
	{
		LayoutCanvas(Screen.width, Screen.height);
	}

	/// <summary>Layout pending.</summary>
	public bool IsLayoutPending()
	{
		return pending;
	}

	/// <summary>The mouse is over the control.</summary>
	public bool IsMouseOver()
	{
		// Input.mousePosition counts y from the screen bottom while GUI rects count from the top,
		// so y is flipped: height 600 and mouse y 100 give 500.
		return Visible && ScreenRect.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
	}

	protected virtual void LayoutCanvas(int w, int h)
	{
		if (parent == null)
		{
			ScreenRect = new Rect(0f, 0f, w, h);
		}
		else
		{
			Rect p = parent.GetDesignRect();
			// Scale is the parent's screen size over its design size: a parent 800 design units
			// wide drawn 1600 wide gives 2, so left 10 and width 100 become x +20 and width 200.
			// Unscaled or a zero design size uses 1. The parent's ScreenRect must already be
			// current, which the parent-first recursion ensures.
			ScreenRect = Place(parent.ScreenRect, Unscaled || p.width == 0f ? 1f : parent.ScreenRect.width / p.width, Unscaled || p.height == 0f ? 1f : parent.ScreenRect.height / p.height);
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
		// Each child gets this combined flag, so disabling a control disables drawing for every
		// descendant.
		bool active = enabledAbove && isEnabled;
		GUI.enabled = active;
		OnPressed();
		BeginScroll();
		// Loops over a snapshot, so a draw handler may add or remove children without breaking the
		// loop.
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
		// The control handles the key before its children, and children stop being asked once one
		// sets handled.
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
		return GetType().Name + " '" + id + "' " + ScreenRect;
	}
}
}
