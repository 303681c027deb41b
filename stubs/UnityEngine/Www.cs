// Stand-in for the Unity 4 engine (not the engine): WWW over real HTTP, and plain Android bridge classes.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
public sealed class WWW
{
	private static readonly HttpClient client = new HttpClient();
	private volatile bool done;
	private byte[] body = new byte[0];
	private string failure;

	public WWW(string url, byte[] postData)
	{
		HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(postData) };
		Task.Run(() => Send(request));
	}

	private async Task Send(HttpRequestMessage request)
	{
		try
		{
			using (HttpResponseMessage response = await client.SendAsync(request))
			{
				body = await response.Content.ReadAsByteArrayAsync();
				if (!response.IsSuccessStatusCode)
				{
					failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
		}
		catch (Exception e)
		{
			failure = e.GetBaseException().Message;
		}
		done = true;
	}

	public bool isDone
	{
		get { return done; }
	}

	public string error
	{
		get { return done ? failure : null; }
	}

	public string text
	{
		get { return done ? Encoding.UTF8.GetString(body) : ""; }
	}
}

public class AndroidJavaObject : IDisposable
{
	public void Call(string methodName, params object[] args)
	{
		// Only the method name is recorded; unlike Unity, no Java method runs.
		Engine.AndroidCalls.Add(methodName);
	}

	public T Call<T>(string methodName, params object[] args)
	{
		// Always the default of T, where Unity returns the Java method's result.
		return default(T);
	}

	public void Dispose()
	{
	}
}

public class AndroidJavaClass : AndroidJavaObject
{
	public AndroidJavaClass(string className)
	{
	}

	/// <summary>A blank Java object (whose calls do nothing) for object fields, else the default.</summary>
	public T GetStatic<T>(string fieldName)
	{
		return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject() : default(T);
	}
}

public static class AndroidJNI
{
	public static int AttachCurrentThread()
	{
		return 0;
	}
}
}
