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
		public Action<Button> OnClick;
		
		private bool autoRepeat;
		
		private string clickSound;
		
		private GUIStyle disabledStyle;
		
		private Button(XmlNode node) : base(node, "button")
		{
			if (node == null)
			{
				return;
			}
			GuiReader.A(node, "autoRepeat", out this.autoRepeat, false);
			GuiReader.A(node, "clickSound", out this.clickSound, string.Empty);
			string textAlign;
			GuiReader.A(node, "textAlign", out textAlign, "center");
			GuiReader.A(node, "fontWeight", out this.ox, "bold");
			GuiReader.A(node, "fontStyle", out this.oX, "normal");
			GuiReader.A(node, "fontFamily", out this.oW, "Ubuntu");
			this.oy.alignment = ((!(textAlign == "left")) ? ((!(textAlign == "center")) ? TextAnchor.MiddleRight : TextAnchor.MiddleCenter) : TextAnchor.MiddleLeft);
			if (DebugLog.d() != MagicPlatform.MOBILE)
			{
				this.oy.fontStyle = GuiHelper.A(this.ox, this.oX);
			}
			else
			{
				this.oy.font = GuiHelper.A(this.oW, this.ow, this.ox, this.oX);
			}
			string upSkin;
			GuiReader.A(node, "upSkin", out upSkin, string.Empty);
			string overSkin;
			GuiReader.A(node, "overSkin", out overSkin, string.Empty);
			string downSkin;
			GuiReader.A(node, "downSkin", out downSkin, string.Empty);
			string disabledSkin;
			GuiReader.A(node, "disabledSkin", out disabledSkin, string.Empty);
			string rollOverColor;
			GuiReader.A(node, "textRollOverColor", out rollOverColor, string.Empty);
			string selectedColor;
			GuiReader.A(node, "textSelectedColor", out selectedColor, string.Empty);
			string disabledColor;
			GuiReader.A(node, "disabledColor", out disabledColor, string.Empty);
			Dictionary<string, string> borders = new Dictionary<string, string>();
			Texture2D normal = GuiHelper.A(upSkin, borders);
			Texture2D overTexture = GuiHelper.B(overSkin);
			Texture2D downTexture = GuiHelper.B(downSkin);
			Texture2D disabledTexture = GuiHelper.B(disabledSkin);
			this.oy.normal.background = (normal ?? this.oy.normal.background);
			this.oy.hover.background = (overTexture ?? normal ?? this.oy.hover.background);
			this.oy.active.background = (downTexture ?? normal ?? this.oy.active.background);
			GuiHelper.A(borders, normal, this.oy.border);
			this.oy.hover.textColor = (string.IsNullOrEmpty(rollOverColor) ? this.oy.normal.textColor : GuiHelper.b(rollOverColor));
			this.oy.active.textColor = (string.IsNullOrEmpty(selectedColor) ? this.oy.normal.textColor : GuiHelper.b(selectedColor));
			this.oy.padding.left = -4;
			this.oy.padding.bottom = 0;
			this.oy.padding.top = 0;
			this.oy.padding.right = 0;
			if (disabledTexture != null)
			{
				this.disabledStyle = new GUIStyle(this.oy);
				this.disabledStyle.normal.background = disabledTexture;
				this.disabledStyle.hover.background = disabledTexture;
				if (!string.IsNullOrEmpty(disabledColor))
				{
					Color color = GuiHelper.b(disabledColor);
					this.disabledStyle.hover.textColor = color;
					this.disabledStyle.normal.textColor = color;
				}
			}
			this.a(65f, 22f);
		}
		
		public Button(Button source) : base(source)
		{
		}
		
		public override void OnPressed()
		{
			base.OnPressed();
			bool clicked = this.DrawButton(this.OW);
			if (clicked && !State.B())
			{
				if (this.OnClick != null)
				{
					GameLoop.Get().fg = new Action(this.InvokeClick);
				}
				if (!string.IsNullOrEmpty(this.clickSound))
				{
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
				if (DebugLog.d() != MagicPlatform.MOBILE)
				{
					this.disabledStyle.fontSize = this.oy.fontSize;
				}
				else
				{
					this.disabledStyle.font = this.oy.font;
				}
			}
		}
		
		public override string ToString()
		{
			return base.ToString() + ((!this.autoRepeat) ? string.Empty : " autorepeat ");
		}
		
		public static Control Create(XmlNode node)
		{
			return (node != null && node.Name == "mx:Button") ? new Button(node) : null;
		}
		
		private bool DrawButton(Rect area)
		{
			if (!this.d() && this.disabledStyle != null)
			{
				GUI.enabled = true;
				GUI.Box(area, this.c(), this.disabledStyle);
				return false;
			}
			return (!this.autoRepeat) ? GUI.Button(area, new GUIContent(this.c(), this.Op), this.oy) : GUI.RepeatButton(area, new GUIContent(this.c(), this.Op), this.oy);
		}
		
		private void InvokeClick()
		{
			this.OnClick.Invoke(this);
		}
	}
}
