/*
 * Builds a clickable text button from an mx:Button XML node. The constructor reads alignment, font
 * and skin attributes into Style and, when a disabled skin texture exists, into a separate
 * disabledStyle. OnPressed draws the button with Unity's immediate GUI through DrawButton, and a
 * reported click is queued on GameLoop as PendingClick instead of calling OnClick directly, then
 * an optional named sound plays. ApplyFontSize keeps disabledStyle's font in step with Style after
 * resizes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using B;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	public class Button : TextControl
	{
		/// <summary>
		/// Invoked later through GameLoop's PendingClick. When it is null, a click still plays the
		/// sound but queues nothing.
		/// </summary>
		public Action<Button> OnClick;
		
		/// <summary>
		/// When true, the button is drawn with GUI.RepeatButton, which reports true on every frame
		/// while held rather than once per click.
		/// </summary>
		private bool autoRepeat;
		
		private string clickSound;
		
		/// <summary>
		/// Null unless a disabledSkin texture was loaded. DrawButton uses it for disabled buttons.
		/// </summary>
		private GUIStyle disabledStyle;
		
		private Button(XmlNode node) : base(node, "button")
		{
			if (node == null)
			{
				return;
			}
			GuiReader.ReadAttribute(node, "autoRepeat", out this.autoRepeat, false);
			GuiReader.ReadAttribute(node, "clickSound", out this.clickSound, string.Empty);
			string textAlign;
			GuiReader.ReadAttribute(node, "textAlign", out textAlign, "center");
			GuiReader.ReadAttribute(node, "fontWeight", out this.FontWeight, "bold");
			GuiReader.ReadAttribute(node, "fontStyle", out this.FontStyleName, "normal");
			GuiReader.ReadAttribute(node, "fontFamily", out this.FontFamily, "Ubuntu");
			// Only "left" and "center" are matched exactly. Any other textAlign value, including
			// "right", gives MiddleRight.
			this.Style.alignment = ((!(textAlign == "left")) ? ((!(textAlign == "center")) ? TextAnchor.MiddleRight : TextAnchor.MiddleCenter) : TextAnchor.MiddleLeft);
			// Desktop platforms set the GUIStyle font style, while mobile loads a concrete font
			// from family, size, weight and style. ApplyFontSize follows the same split.
			if (DebugLog.GetPlatform() != MagicPlatform.MOBILE)
			{
				this.Style.fontStyle = GuiHelper.GetFontStyle(this.FontWeight, this.FontStyleName);
			}
			else
			{
				this.Style.font = GuiHelper.LoadFont(this.FontFamily, this.FontSize, this.FontWeight, this.FontStyleName);
			}
			string upSkin;
			GuiReader.ReadAttribute(node, "upSkin", out upSkin, string.Empty);
			string overSkin;
			GuiReader.ReadAttribute(node, "overSkin", out overSkin, string.Empty);
			string downSkin;
			GuiReader.ReadAttribute(node, "downSkin", out downSkin, string.Empty);
			string disabledSkin;
			GuiReader.ReadAttribute(node, "disabledSkin", out disabledSkin, string.Empty);
			string rollOverColor;
			GuiReader.ReadAttribute(node, "textRollOverColor", out rollOverColor, string.Empty);
			string selectedColor;
			GuiReader.ReadAttribute(node, "textSelectedColor", out selectedColor, string.Empty);
			string disabledColor;
			GuiReader.ReadAttribute(node, "disabledColor", out disabledColor, string.Empty);
			Dictionary<string, string> borders = new Dictionary<string, string>();
			Texture2D normal = GuiHelper.LoadTexture(upSkin, borders);
			Texture2D overTexture = GuiHelper.LoadTexture(overSkin);
			Texture2D downTexture = GuiHelper.LoadTexture(downSkin);
			Texture2D disabledTexture = GuiHelper.LoadTexture(disabledSkin);
			// Hover and pressed backgrounds fall back to the up skin and then to the style's
			// existing texture, so an up skin alone skins all three states.
			this.Style.normal.background = (normal ?? this.Style.normal.background);
			this.Style.hover.background = (overTexture ?? normal ?? this.Style.hover.background);
			this.Style.active.background = (downTexture ?? normal ?? this.Style.active.background);
			// The borders dictionary is filled only while loading the up skin, so the borders
			// applied here come from that texture's load.
			GuiHelper.ApplyBorders(borders, normal, this.Style.border);
			this.Style.hover.textColor = (string.IsNullOrEmpty(rollOverColor) ? this.Style.normal.textColor : GuiHelper.ParseColor(rollOverColor));
			this.Style.active.textColor = (string.IsNullOrEmpty(selectedColor) ? this.Style.normal.textColor : GuiHelper.ParseColor(selectedColor));
			this.Style.padding.left = -4;
			this.Style.padding.bottom = 0;
			this.Style.padding.top = 0;
			this.Style.padding.right = 0;
			if (disabledTexture != null)
			{
				// The disabled style copies Style after all the settings above, so it shares
				// alignment, font and padding. It swaps only the backgrounds and, optionally, the
				// text color.
				this.disabledStyle = new GUIStyle(this.Style);
				this.disabledStyle.normal.background = disabledTexture;
				this.disabledStyle.hover.background = disabledTexture;
				if (!string.IsNullOrEmpty(disabledColor))
				{
					Color color = GuiHelper.ParseColor(disabledColor);
					this.disabledStyle.hover.textColor = color;
					this.disabledStyle.normal.textColor = color;
				}
			}
			this.SetDefaultSize(65f, 22f);
		}
		
		public Button(Button source) : base(source)
		{
		}
		
		public override void OnPressed()
		{
			base.OnPressed();
			// The button is drawn on every call. OnClick is queued and the sound played only when
			// a click is reported and State input is not blocked.
			bool clicked = this.DrawButton(this.ScreenRect);
			if (clicked && !State.IsInputBlocked())
			{
				if (this.OnClick != null)
				{
					// Assigning InvokeClick to PendingClick hands the handler to GameLoop instead
					// of running it inside the GUI draw.
					GameLoop.Get().PendingClick = new Action(this.InvokeClick);
				}
				if (!string.IsNullOrEmpty(this.clickSound))
				{
					// The sound is found by GameObject name and played only when that object
					// exists with an audio component and a clip.
					GameObject gameObject = GameObject.Find(this.clickSound);
					if (gameObject != null && gameObject.audio != null && gameObject.audio.clip != null)
					{
						gameObject.audio.PlayOneShot(gameObject.audio.clip);
					}
				}
			}
		}
		
		protected override void ApplyFontSize(int width, int height)
		{
			base.ApplyFontSize(width, height);
			if (this.disabledStyle != null)
			{
				if (DebugLog.GetPlatform() != MagicPlatform.MOBILE)
				{
					// Mirrors the constructor's platform split so disabled text keeps the same
					// size or font as enabled text.
					this.disabledStyle.fontSize = this.Style.fontSize;
				}
				else
				{
					this.disabledStyle.font = this.Style.font;
				}
			}
		}
		
		public override string ToString()
		{
			return base.ToString() + ((!this.autoRepeat) ? string.Empty : " autorepeat ");
		}
		
		public static Control Create(XmlNode node)
		{
			// Returns null for a null node or any element name other than mx:Button.
			return (node != null && node.Name == "mx:Button") ? new Button(node) : null;
		}
		
		private bool DrawButton(Rect area)
		{
			if (!this.IsEnabled() && this.disabledStyle != null)
			{
				// GUI.enabled is forced on so the Box renders with the disabled skin's own look. A
				// Box never reports a click, so this branch returns false.
				GUI.enabled = true;
				GUI.Box(area, this.GetText(), this.disabledStyle);
				return false;
			}
			return (!this.autoRepeat) ? GUI.Button(area, new GUIContent(this.GetText(), this.Tooltip), this.Style) : GUI.RepeatButton(area, new GUIContent(this.GetText(), this.Tooltip), this.Style);
		}
		
		private void InvokeClick()
		{
			// OnClick is read when GameLoop runs the pending action, not at the moment of the
			// click.
			this.OnClick.Invoke(this);
		}
	}
}
