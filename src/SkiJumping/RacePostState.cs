/*
 * Message dialog that can offer to post the result to Facebook. SetPostMode swaps the OK button
 * for a canvas holding a left OK button and a post button. Post hides the dialog and opens a
 * confirmation showing ConfirmMessage. Accepting builds a quoted key-value payload and invokes
 * "post" on a FacebookBridge child; declining closes the dialog, and so does the bridge closing.
 * OnEnable2 turns post mode off, so a SetPostMode call made before the dialog is enabled is
 * undone.
 */
using System;
using B;
using C;
using Race.Base;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;

namespace SkiJumping
{
	public class RacePostState : MessageDialog
	{
		public Button ButtonOkLeft;

		public Button ButtonPost;

		public Canvas CanvasPost;

		public string ConfirmMessage;

		public string PostMessage;

		public override void OnChildClosed(ControlNode child)
		{
			base.OnChildClosed(child);
			ConfirmDialogNode confirmDialog = child as ConfirmDialogNode;
			if (confirmDialog != null)
			{
				if (confirmDialog.IsAccepted())
				{
					// "[bundleId]" and "[platform]" in the localized link are filled from the
					// product state and DebugLog.GetRuntimePlatform().
					string actionLink = Localizer.Get("AndroidJavaManager.PostActionLink", string.Empty).Replace("[bundleId]", State.GetState<ProductState>().CurrentProduct.ProductIdentifier).Replace("[platform]", DebugLog.GetRuntimePlatform().ToString());
					// Keys and values are single-quoted, so values must have quotes and
					// backslashes escaped.
					string format = "'fbid':'{0}', 'message':'{1}', 'name':'{2}', 'link':'{3}', 'caption':'{4}', 'description':'{5}', 'picture':'{6}', 'actionName':'{7}', 'actionLink':'{8}'";
					// The values are inserted inside single quotes, with backslashes and quotes escaped.
					string payload = string.Format(format, Array.ConvertAll(new object[] { State.GetState<ProfileState>().GetProfile().Player.SocialId, PostMessage, Localizer.Get("AndroidJavaManager.PostName"), Localizer.Get("AndroidJavaManager.PostLink"), Localizer.Get("AndroidJavaManager.PostCaption"), Localizer.Get("AndroidJavaManager.PostDesc"), Localizer.Get("AndroidJavaManager.PostPic"), Localizer.Get("AndroidJavaManager.PostActionName", string.Empty), actionLink }, value => (object)Convert.ToString(value).Replace("\\", "\\\\").Replace("'", "\\'")));
					// The outer braces are added after formatting because literal braces inside a
					// string.Format pattern would need doubling.
					payload = "{" + payload + "}";
					AddChild<FacebookBridge>();
					State.GetState<FacebookBridge>().Invoke("post", new object[1] { payload });
				}
				else
				{
					Close();
				}
			}
			else if (child is FacebookBridge)
			{
				Close();
			}
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			// The left OK button reuses the main OK button's handler and text.
			ButtonOkLeft.OnClick = ButtonOk.OnClick;
			ButtonPost.OnClick = OnPostClick;
			ButtonOkLeft.SetText(ButtonOk.GetText());
			SetPostMode(false);
		}

		public void SetPostMode(bool postMode)
		{
			ButtonOk.Visible = !postMode;
			CanvasPost.Visible = postMode;
		}

		private void ShowPostConfirm()
		{
			// The dialog is hidden while the confirmation is up; it is closed, not shown again,
			// once the confirmation or the bridge finishes.
			FindControl().Visible = false;
			AddChild<ConfirmDialogNode>();
			State.GetState<ConfirmDialogNode>().Text.SetText(ConfirmMessage);
		}

		private void OnPostClick(Button button)
		{
			ShowPostConfirm();
		}
	}
}
