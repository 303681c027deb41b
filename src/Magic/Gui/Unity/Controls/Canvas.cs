/*
 * Implements the container control for mx:Canvas and mx:Application nodes. The constructor reads
 * scroll policies, custom scrollbar skins, enter and exit button ids, an aspect-ratio mode and an
 * optional camera name. LayoutCanvas then scales scrollbar sizes to the current rect, runs the
 * base layout, recomputes the scroll area, resolves the button ids once and fits the camera
 * viewport to the canvas. UpdateScrollArea sets isScrolling and scrollContent from the bounds of
 * visible descendants, and BeginScroll and EndScroll wrap child drawing in a Unity scroll view
 * only while isScrolling is true. TryHandleKey turns input events into clicks on the enter and
 * escape buttons.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using B;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	public class Canvas : Control
	{
		/// <summary>
		/// True when either scroll policy attribute is "on". Only then is the scroll area computed.
		/// </summary>
		public bool IsScrollable;
		
		public Vector2 ScrollPosition = Vector2.zero;
		
		/// <summary>
		/// Height of the horizontal bar in design pixels. A value of -1 means no custom horizontal
		/// skin was loaded, and LayoutCanvas leaves those styles unscaled.
		/// </summary>
		private int horizontalBarHeight = -1;
		
		private Button enterButton;
		
		/// <summary>
		/// Id of the button clicked from TryHandleKey. It is cleared after LayoutCanvas tries to
		/// resolve it, whether or not the button was found.
		/// </summary>
		private string enterButtonId;
		
		private Button escapeButton;
		
		private string escapeButtonId;
		
		/// <summary>
		/// Camera whose viewport LayoutCanvas fits to this canvas's screen rect.
		/// </summary>
		private Camera targetCamera;
		
		/// <summary>
		/// Set by UpdateScrollArea when visible content reaches past the canvas rect. It gates both
		/// BeginScroll and EndScroll.
		/// </summary>
		private bool isScrolling;
		
		/// <summary>
		/// Width of the vertical bar in design pixels, or -1 when no custom vertical skin was
		/// loaded. It is taken from the thumb and raised to the track width if the track is wider.
		/// </summary>
		private int verticalBarWidth = -1;
		
		/// <summary>
		/// Compared against "height", "width" and "both" in ApplyAspectRatio. An empty value
		/// disables the adjustment.
		/// </summary>
		private string aspectMode;
		
		private GUIStyle horizontalTrackStyle;
		
		private GUIStyle horizontalThumbStyle;
		
		private GUIStyle verticalThumbStyle;
		
		private GUIStyle verticalTrackStyle;
		
		/// <summary>
		/// Screen-space bounds of all visible content, passed to GUI.BeginScrollView as the view
		/// rect.
		/// </summary>
		private Rect scrollContent;
		
		private Canvas(XmlNode node) : base(node)
		{
			if (node == null)
			{
				return;
			}
			string horizontalPolicy;
			GuiReader.ReadAttribute(node, "horizontalScrollPolicy", out horizontalPolicy, "off");
			string verticalPolicy;
			GuiReader.ReadAttribute(node, "verticalScrollPolicy", out verticalPolicy, "off");
			GuiReader.ReadAttribute(node, "enterState", out this.enterButtonId, string.Empty);
			GuiReader.ReadAttribute(node, "exitState", out this.escapeButtonId, string.Empty);
			GuiReader.ReadAttribute(node, "maintainAspectRatio", out this.aspectMode, string.Empty);
			string cameraName;
			GuiReader.ReadAttribute(node, "camera", out cameraName, string.Empty);
			// Scrollbar skins are loaded only for scrollable canvases. Other canvases keep null
			// styles and -1 bar sizes.
			this.IsScrollable = (horizontalPolicy == "on" || verticalPolicy == "on");
			if (this.IsScrollable)
			{
				Dictionary<string, string> borders = new Dictionary<string, string>();
				borders.Clear();
				Texture2D upTexture = this.LoadSkin(node, "horizontalScrollBarStyleName", "thumbUpSkin", borders);
				Texture2D overTexture = this.LoadSkin(node, "horizontalScrollBarStyleName", "thumbOverSkin", borders);
				Texture2D downTexture = this.LoadSkin(node, "horizontalScrollBarStyleName", "thumbDownSkin", borders);
				// A custom thumb style is built if any thumb state has a texture. Missing states
				// fall back to the up texture and then to the skin's default.
				if (upTexture != null || overTexture != null || downTexture != null)
				{
					this.horizontalThumbStyle = GuiHelper.CopyStyle("horizontalscrollbarthumb");
					this.horizontalThumbStyle.normal.background = (upTexture ?? this.horizontalThumbStyle.normal.background);
					this.horizontalThumbStyle.hover.background = (overTexture ?? upTexture ?? this.horizontalThumbStyle.hover.background);
					this.horizontalThumbStyle.active.background = (downTexture ?? upTexture ?? this.horizontalThumbStyle.active.background);
					GuiHelper.ApplyBorders(borders, upTexture, this.horizontalThumbStyle.border);
					// The bar height starts from the thumb's normal background and is raised to
					// the track height below if that is taller. A thumb of 12 and a track of 16
					// give 16.
					this.horizontalBarHeight = this.horizontalThumbStyle.normal.background.height;
					this.horizontalThumbStyle.padding.bottom = 0;
					this.horizontalThumbStyle.padding.top = 0;
					this.horizontalThumbStyle.padding.right = 0;
					this.horizontalThumbStyle.padding.left = 0;
					this.horizontalThumbStyle.overflow.bottom = 0;
					this.horizontalThumbStyle.overflow.top = 0;
					this.horizontalThumbStyle.overflow.right = 0;
					this.horizontalThumbStyle.overflow.left = 0;
				}
				upTexture = this.LoadSkin(node, "horizontalScrollBarStyleName", "trackSkin", borders);
				if (upTexture != null)
				{
					this.horizontalTrackStyle = GuiHelper.CopyStyle("horizontalscrollbar");
					this.horizontalTrackStyle.normal.background = upTexture;
					GuiHelper.ApplyBorders(borders, upTexture, this.horizontalTrackStyle.border);
					this.horizontalBarHeight = Math.Max(upTexture.height, this.horizontalBarHeight);
				}
				borders.Clear();
				upTexture = this.LoadSkin(node, "verticalScrollBarStyleName", "thumbUpSkin", borders);
				overTexture = this.LoadSkin(node, "verticalScrollBarStyleName", "thumbOverSkin", borders);
				downTexture = this.LoadSkin(node, "verticalScrollBarStyleName", "thumbDownSkin", borders);
				if (upTexture != null || overTexture != null || downTexture != null)
				{
					this.verticalThumbStyle = GuiHelper.CopyStyle("verticalscrollbarthumb");
					this.verticalThumbStyle.normal.background = (upTexture ?? this.verticalThumbStyle.normal.background);
					this.verticalThumbStyle.hover.background = (overTexture ?? upTexture ?? this.verticalThumbStyle.hover.background);
					this.verticalThumbStyle.active.background = (downTexture ?? upTexture ?? this.verticalThumbStyle.active.background);
					GuiHelper.ApplyBorders(borders, upTexture, this.verticalThumbStyle.border);
					this.verticalBarWidth = this.verticalThumbStyle.normal.background.width;
					this.verticalThumbStyle.padding.bottom = 0;
					this.verticalThumbStyle.padding.top = 0;
					this.verticalThumbStyle.padding.right = 0;
					this.verticalThumbStyle.padding.left = 0;
					this.verticalThumbStyle.overflow.bottom = 0;
					this.verticalThumbStyle.overflow.top = 0;
					this.verticalThumbStyle.overflow.right = 0;
					this.verticalThumbStyle.overflow.left = 0;
				}
				borders.Clear();
				upTexture = this.LoadSkin(node, "verticalScrollBarStyleName", "trackSkin", borders);
				if (upTexture != null)
				{
					this.verticalTrackStyle = GuiHelper.CopyStyle("verticalscrollbar");
					this.verticalTrackStyle.normal.background = upTexture;
					GuiHelper.ApplyBorders(borders, upTexture, this.verticalTrackStyle.border);
					this.verticalBarWidth = Math.Max(upTexture.width, this.verticalBarWidth);
				}
			}
			// A named camera that cannot be found, or has no Camera component, only logs a
			// warning. targetCamera stays null and no viewport is set.
			if (!string.IsNullOrEmpty(cameraName))
			{
				GameObject gameObject = GameObject.Find(cameraName);
				if (gameObject != null)
				{
					this.targetCamera = gameObject.GetComponent<Camera>();
				}
				if (this.targetCamera == null)
				{
					DebugLog.LogWarning(LogCat.GUI, "Failed to get camera '" + cameraName + "' for canvas '" + base.GetId() + "'", null);
				}
			}
		}
		
		public Canvas(Canvas source) : base(source)
		{
		}
		
		public override void ShiftX(float offset)
		{
			base.ShiftX(offset);
			// The scroll content rect is shifted along with the controls so the scroll view keeps
			// matching their moved positions.
			this.scrollContent.x += offset;
		}
		
		public override void ShiftY(float offset)
		{
			base.ShiftY(offset);
			this.scrollContent.y += offset;
		}
		
		protected override void ApplyAspectRatio(float width, float height)
		{
			base.ApplyAspectRatio(width, height);
			// Runs only when a mode is set and the canvas is scaled. It resizes one axis from the
			// other to keep the design width-to-height ratio.
			if (!string.IsNullOrEmpty(this.aspectMode) && !this.Unscaled)
			{
				float designAspect = this.GetDesignRect().width / this.GetDesignRect().height;
				float parentAspect = this.GetParent().GetRect().width / this.GetParent().GetRect().height;
				// Mode "both" picks the axis by comparing aspects. A 400x300 design (1.33) inside
				// a 1920x1080 parent (1.78) has a relatively wider parent, so width is recomputed:
				// a 600-high rect becomes 400/300*600 = 800 wide.
				if (this.aspectMode == "height" || (this.aspectMode == "both" && parentAspect > designAspect))
				{
					float newWidth = this.GetDesignRect().width / this.GetDesignRect().height * this.GetRect().height;
					// The new width is anchored by the layout constraint. Horizontal centering
					// keeps the center, a right constraint keeps the right edge, and otherwise the
					// left edge stays.
					if (this.GetHorizontalCenter().HasValue)
					{
						this.ScreenRect.x = this.ScreenRect.x + this.ScreenRect.width / 2f - newWidth / 2f;
					}
					else if (this.GetRight().HasValue)
					{
						this.ScreenRect.x = this.ScreenRect.x + this.ScreenRect.width - newWidth;
					}
					this.ScreenRect.width = newWidth;
				}
				else if (this.aspectMode == "width" || (this.aspectMode == "both" && parentAspect < designAspect))
				{
					// Same idea on the other axis: height comes from width, anchored at the
					// vertical center, at the bottom, or otherwise at the top.
					float newHeight = this.GetDesignRect().height / this.GetDesignRect().width * this.GetRect().width;
					if (this.GetVerticalCenter().HasValue)
					{
						this.ScreenRect.y = this.ScreenRect.y + this.ScreenRect.height / 2f - newHeight / 2f;
					}
					else if (this.GetBottom().HasValue)
					{
						this.ScreenRect.y = this.ScreenRect.y + this.ScreenRect.height - newHeight;
					}
					this.ScreenRect.height = newHeight;
				}
			}
		}
		
		protected override void TryHandleKey(object inputEvent, ref bool handled)
		{
			// Any key-down event clicks the escape button when the owner has no children and the
			// button is enabled, visible and has a handler. The handler runs immediately, not
			// through GameLoop.
			if (inputEvent is KeyDownEvent && this.GetOwner().Children.Count == 0 && this.escapeButton != null && this.escapeButton.IsEnabled() && this.escapeButton.Visible && this.escapeButton.OnClick != null)
			{
				handled = true;
				this.escapeButton.OnClick(this.escapeButton);
			}
			// A mouse-down event clicks the enter button under the same enabled, visible and
			// handler checks. Either check can mark the event handled.
			if (inputEvent is MouseDownEvent && this.enterButton != null && this.enterButton.IsEnabled() && this.enterButton.Visible && this.enterButton.OnClick != null)
			{
				handled = true;
				this.enterButton.OnClick(this.enterButton);
			}
		}
		
		public override void BeginScroll()
		{
			base.BeginScroll();
			if (this.isScrolling)
			{
				// The thumb styles are read from GUI.skin, so the custom styles are swapped in
				// only around BeginScrollView. The originals are restored straight after, leaving
				// other controls on the default skin.
				GUIStyle horizontalScrollbar = GUI.skin.horizontalScrollbar;
				GUIStyle horizontalScrollbarThumb = GUI.skin.horizontalScrollbarThumb;
				GUIStyle verticalScrollbar = GUI.skin.verticalScrollbar;
				GUIStyle verticalScrollbarThumb = GUI.skin.verticalScrollbarThumb;
				GUI.skin.horizontalScrollbar = (this.horizontalTrackStyle ?? horizontalScrollbar);
				GUI.skin.horizontalScrollbarThumb = (this.horizontalThumbStyle ?? horizontalScrollbarThumb);
				GUI.skin.verticalScrollbar = (this.verticalTrackStyle ?? verticalScrollbar);
				GUI.skin.verticalScrollbarThumb = (this.verticalThumbStyle ?? verticalScrollbarThumb);
				// BeginScrollView returns the position after any user dragging or wheel input, so
				// ScrollPosition is written back on each call.
				this.ScrollPosition = GUI.BeginScrollView(this.ScreenRect, this.ScrollPosition, this.scrollContent, GUI.skin.horizontalScrollbar, GUI.skin.verticalScrollbar);
				GUI.skin.horizontalScrollbar = horizontalScrollbar;
				GUI.skin.horizontalScrollbarThumb = horizontalScrollbarThumb;
				GUI.skin.verticalScrollbar = verticalScrollbar;
				GUI.skin.verticalScrollbarThumb = verticalScrollbarThumb;
			}
		}
		
		protected override void EndScroll()
		{
			base.EndScroll();
			// isScrolling must have the same value here as in BeginScroll, otherwise Unity's begin
			// and end scroll view calls would be unbalanced.
			if (this.isScrolling)
			{
				GUI.EndScrollView();
			}
		}
		
		protected override void LayoutCanvas(int width, int height)
		{
			if (!this.Unscaled)
			{
				if (this.horizontalBarHeight != -1)
				{
					if (this.horizontalThumbStyle != null)
					{
						// Bar sizes scale with the canvas against its design size. A bar of 16
						// with design height 300 and rect height 600 gives fixedHeight 32.
						this.horizontalThumbStyle.fixedHeight = this.horizontalBarHeight * this.GetRect().height / this.GetDesignRect().height;
					}
					if (this.horizontalTrackStyle != null)
					{
						this.horizontalTrackStyle.fixedHeight = this.horizontalBarHeight * this.GetRect().height / this.GetDesignRect().height;
					}
				}
				if (this.verticalBarWidth != -1)
				{
					if (this.verticalThumbStyle != null)
					{
						this.verticalThumbStyle.fixedWidth = this.verticalBarWidth * this.GetRect().width / this.GetDesignRect().width;
					}
					if (this.verticalTrackStyle != null)
					{
						this.verticalTrackStyle.fixedWidth = this.verticalBarWidth * this.GetRect().width / this.GetDesignRect().width;
					}
				}
			}
			// The scroll area is recomputed after the base layout has placed the children, since
			// it measures their rects.
			base.LayoutCanvas(width, height);
			this.RefreshScrollArea();
			// Button ids are resolved from the root on the first layout that sees them. The id is
			// then cleared, so a missing button is warned about once and never looked up again.
			if (this.enterButton == null && !string.IsNullOrEmpty(this.enterButtonId))
			{
				this.enterButton = this.GetRoot().GetControlById<Button>(this.enterButtonId);
				if (this.enterButton == null)
				{
					DebugLog.LogWarning(LogCat.GUI, string.Format("Failed to set '{0}' as button enter for canvas '{1}'", this.enterButtonId, base.GetId()), null);
				}
				this.enterButtonId = string.Empty;
			}
			if (this.escapeButton == null && !string.IsNullOrEmpty(this.escapeButtonId))
			{
				this.escapeButton = this.GetRoot().GetControlById<Button>(this.escapeButtonId);
				if (this.escapeButton == null)
				{
					DebugLog.LogWarning(LogCat.GUI, string.Format("Failed to set '{0}' as button esc for canvas '{1}'", this.escapeButtonId, base.GetId()), null);
				}
				this.escapeButtonId = string.Empty;
			}
			if (this.targetCamera != null)
			{
				this.targetCamera.orthographic = true;
				// A camera viewport is normalized and measured from the bottom, hence the flip. On
				// a 1000x800 screen, a rect at (100, 200) sized 400x300 gives (0.1, 0.375, 0.4,
				// 0.375).
				this.targetCamera.rect = new Rect(this.ScreenRect.x / Screen.width, 1f - (this.ScreenRect.y + this.ScreenRect.height) / Screen.height, this.ScreenRect.width / Screen.width, this.ScreenRect.height / Screen.height);
			}
		}
		
		public override string ToString()
		{
			// The enter and exit ids appear only before LayoutCanvas has consumed them.
			return string.Concat(new string[]
			{
				base.ToString(),
				" scrolling ",
				this.IsScrollable.ToString().ToLower(),
				(this.enterButtonId.Length != 0) ? (" enter " + this.enterButtonId) : string.Empty,
				(this.escapeButtonId.Length != 0) ? (" exit " + this.escapeButtonId) : string.Empty,
				" maintainAR ",
				this.aspectMode.ToLower()
			});
		}
		
		public static Control Create(XmlNode node)
		{
			// Both mx:Canvas and mx:Application elements become a Canvas. Anything else gives
			// null.
			if (node != null && (node.Name == "mx:Canvas" || node.Name == "mx:Application"))
			{
				return new Canvas(node);
			}
			return null;
		}
		
		public void ScrollToBottom()
		{
			// Does nothing unless the last UpdateScrollArea found content outside the rect.
			if (!this.isScrolling)
			{
				return;
			}
			Vector2 max = new Vector2(float.MinValue, float.MinValue);
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
			Canvas.ComputeBounds(this, ref min, ref max, true);
			// Puts the bottom of the content at the bottom of the view. Rect y 100, content from
			// 100 to 900 and view height 300 give scroll y 500.
			this.ScrollPosition.y = this.GetRect().y - min.y + (max.y - min.y) - this.GetRect().height;
		}
		
		public void ScrollToTop()
		{
			if (!this.isScrolling)
			{
				return;
			}
			Vector2 max = new Vector2(float.MinValue, float.MinValue);
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
			Canvas.ComputeBounds(this, ref min, ref max, true);
			// This is 0 unless visible content lies above the canvas's top edge.
			this.ScrollPosition.y = this.GetRect().y - min.y;
		}
		
		public void RefreshScrollArea()
		{
			// Passing null resets ScrollPosition to the canvas origin within the content, so each
			// layout puts overflowing content back at its start.
			this.UpdateScrollArea(null);
		}
		
		public void UpdateScrollArea(Vector2? position)
		{
			if (!this.IsScrollable)
			{
				return;
			}
			Vector2 max = new Vector2(float.MinValue, float.MinValue);
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
			Canvas.ComputeBounds(this, ref min, ref max, true);
			// Scrolling is needed when any visible descendant lies outside the canvas rect on any
			// side. An invisible canvas leaves min at MaxValue and max at MinValue, so this stays
			// false.
			this.isScrolling = (this.GetRect().x > min.x || this.GetRect().y > min.y || this.GetRect().x + this.GetRect().width < max.x || this.GetRect().y + this.GetRect().height < max.y);
			if (this.isScrolling)
			{
				// A given position is used as-is. Without one, the view starts at the canvas's own
				// origin within the content.
				this.ScrollPosition = ((position == null) ? new Vector2(this.GetRect().x - min.x, this.GetRect().y - min.y) : position.Value);
				// scrollContent is refreshed only while scrolling. When nothing overflows it keeps
				// its previous value, but isScrolling stops it being used.
				this.scrollContent = new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
			}
		}
		
		private static void ComputeBounds(Control control, ref Vector2 min, ref Vector2 max, bool skipMax)
		{
			// Hidden controls and their whole subtrees are left out of the bounds.
			if (!control.Visible)
			{
				return;
			}
			min.x = Mathf.Min(control.GetRect().x, min.x);
			min.y = Mathf.Min(control.GetRect().y, min.y);
			// With skipMax, the starting control contributes only its top-left corner, so the far
			// edges come from children alone. Recursive calls always include the full rect.
			if (!skipMax)
			{
				max.x = Mathf.Max(control.GetRect().x + control.GetRect().width, max.x);
				max.y = Mathf.Max(control.GetRect().y + control.GetRect().height, max.y);
			}
			foreach (Control child in control.GetChildren())
			{
				Canvas.ComputeBounds(child, ref min, ref max, false);
			}
		}
		
		private Texture2D LoadSkin(XmlNode node, string styleName, string skinName, Dictionary<string, string> borders)
		{
			// The styleName parameter is overwritten with the attribute's value, the name of a
			// style whose skinName property holds the texture name. When ReadAttribute returns
			// false, the method returns null.
			if (GuiReader.ReadAttribute(node, styleName, out styleName, string.Empty))
			{
				string textureName;
				GuiReader.GetStyleProperty(styleName, skinName, out textureName);
				return GuiHelper.LoadTexture(textureName, borders);
			}
			return null;
		}
	}
}
