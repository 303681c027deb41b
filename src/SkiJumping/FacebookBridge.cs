/*
 * Calls a Java-side object over JNI on a device; in the editor it builds canned
 * semicolon-separated replies instead. Replies reach OnEvent as ResponseEvents and are split into
 * ResponseArgs. A caller adds the bridge as a child, calls Invoke, and reads ResponseArgs in its
 * own OnChildClosed once the bridge closes. A "general" error reply opens a MessageDialog, and the
 * bridge closes only when that dialog closes.
 */
namespace SkiJumping
{
	public class FacebookBridge : State
	{
		public string[] ResponseArgs;
		private UnityEngine.AndroidJavaObject activity;

		public override void OnChildClosed(ControlNode p)
		{
			if (p is global::C.MessageDialog)
			{
				Close();
			}
			base.OnChildClosed(p);
		}

		public override void OnEvent(object p, ref bool handled)
		{
			if (p is ControlNode.ResponseEvent)
			{
				// Index 0 names the method and the rest are fields, so "getAppFriends;A;B" gives
				// three entries.
				ResponseArgs = ((ControlNode.ResponseEvent)p).Reply.Split(new char[] { ';' });
				// "general" replies return without closing, so on an error the bridge stays open
				// until the MessageDialog child closes.
				if (ResponseArgs[0] == "general")
				{
					switch (ResponseArgs[1])
					{
						case "error":
						case "facebook-error":
							AddChild<global::C.MessageDialog>();
							GetState<global::C.MessageDialog>().Text.SetText(global::B.Localizer.Get("AndroidJavaManager.FbError"));
							break;
					}
					return;
				}
				if (IsVisible())
				{
					Close();
				}
			}
		}

		public void Invoke(string method, params object[] args)
		{
			// Cleared so a listener never reads the previous reply when this call closes without a
			// new one.
			ResponseArgs = null;
			if (!UnityEngine.Application.isEditor)
			{
				// On a device the bridge stays open here until a ResponseEvent reaches OnEvent.
				GetActivity().Call(method, args);
				return;
			}

			string response = null;
			switch (method)
			{
				case "getUserInfo":
					response = "getUserInfo;100000000000001;Jane Sample;jane.sample@example.com";
					break;
				case "getFriends":
					response = "getFriends;100000000000002;Jane Sample;100000000000003;Jane Sample;100000000000004;Jane Sample;100000000000101;Test01;100000000000102;Test02;100000000000103;Test03;100000000000104;Test04;100000000000105;Test05;100000000000106;Test06;100000000000107;Test07;100000000000108;Test08;100000000000109;Test09;100000000000110;Test10";
					break;
				case "getAppFriends":
					response = "getAppFriends;100000000000003;100000000000001;100000000000004";
					break;
				case "post":
					response = "post";
					break;
				case "recommendApp":
					response = "recommendApp";
					break;
				case "logout":
					response = "logout";
					break;
			}
			if (response != null)
			{
				ControlNode.ResponseEvent responseEvent = new ControlNode.ResponseEvent();
				responseEvent.Reply = response;
				// The canned reply takes the same ResponseEvent broadcast that OnEvent handles on
				// a device.
				ControlNode.Broadcast(responseEvent, true);
			}
			// Covers methods with no canned reply; the IsVisible check keeps Close from running
			// twice when OnEvent already closed the bridge.
			if (IsVisible())
			{
				Close();
			}
		}

		public T Invoke<T>(string method, params object[] args)
		{
			ResponseArgs = null;
			// Returns the Java result directly, with no editor fallback and no ResponseEvent.
			return GetActivity().Call<T>(method, args);
		}

		public UnityEngine.AndroidJavaObject GetActivity()
		{
			// Looked up once and cached; the thread is attached to the JVM before the first JNI
			// call.
			if (activity == null)
			{
				UnityEngine.AndroidJNI.AttachCurrentThread();
				using (UnityEngine.AndroidJavaClass javaClass = new UnityEngine.AndroidJavaClass("com.bratenor.sj12.quavilor.AndroidFb"))
				{
					activity = javaClass.GetStatic<UnityEngine.AndroidJavaObject>("CurrentActivity");
				}
			}
			return activity;
		}

		public void Init(string appId)
		{
			GetActivity().Call("init", new object[] { appId });
		}
	}
}
