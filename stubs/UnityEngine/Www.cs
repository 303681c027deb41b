// Stand-in for the Unity 4 engine (not the engine): WWW over real HTTP, and plain Android bridge classes.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
public sealed class WWWForm
{
	private readonly StringBuilder body = new StringBuilder();

	public void AddField(string fieldName, string value)
	{
		body.Append(body.Length > 0 ? "&" : "").Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
	}

	public void AddField(string fieldName, int i)
	{
		AddField(fieldName, i.ToString());
	}

	public byte[] data
	{
		get { return Encoding.UTF8.GetBytes(body.ToString()); }
	}

	public Dictionary<string, string> headers
	{
		get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
	}
}

public sealed class WWW : IDisposable
{
	private static readonly HttpClient client = new HttpClient();
	private volatile bool done;
	private byte[] body = new byte[0];
	private string failure;

	public WWW(string url) : this(url, null, null)
	{
	}

	public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
	{
	}

	public WWW(string url, byte[] postData) : this(url, postData, null)
	{
	}

	public WWW(string url, byte[] postData, Dictionary<string, string> headers)
	{
		this.url = url;
		HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
		string type = "application/x-www-form-urlencoded";
		if (postData != null)
		{
			request.Content = new ByteArrayContent(postData);
		}
		foreach (KeyValuePair<string, string> h in headers ?? new Dictionary<string, string>())
		{
			if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
			{
				type = h.Value;
			}
			else
			{
				request.Headers.TryAddWithoutValidation(h.Key, h.Value);
			}
		}
		if (request.Content != null)
		{
			request.Content.Headers.TryAddWithoutValidation("Content-Type", type);
		}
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

	public string url { get; private set; }

	public bool isDone
	{
		get { return done; }
	}

	public string error
	{
		get { return done ? failure : null; }
	}

	public byte[] bytes
	{
		get { return done ? body : new byte[0]; }
	}

	public string text
	{
		get { return Encoding.UTF8.GetString(bytes); }
	}

	public void Dispose()
	{
	}
}

public class AndroidJavaObject : IDisposable
{
	public void Call(string methodName, params object[] args)
	{
		Engine.AndroidCalls.Add(methodName);
	}

	public T Call<T>(string methodName, params object[] args)
	{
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
