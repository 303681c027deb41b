// Stand-in for the game server (not the server): HTTP on loopback, in memory; every answer is computed
// from what the clients sent and what it stored. Handlers are methods marked [Command("name")], written
// per area in the partial files beside this one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Servers
{
[AttributeUsage(AttributeTargets.Method)]
public sealed class CommandAttribute : Attribute
{
	public readonly string Name;

	public CommandAttribute(string name)
	{
		Name = name;
	}
}

public sealed class Account
{
	public int Id;
	public string Nickname;
	public string Password;
	public string SocialId;
	public string Edition;
	public string Language;
	public readonly Dictionary<string, string> Properties = new Dictionary<string, string>();
	/// <summary>Best score per competition id (distance ×1000 in a qualifier, points ×1000 in a tournament).</summary>
	public readonly Dictionary<int, int> Results = new Dictionary<int, int>();
	public readonly HashSet<int> Entries = new HashSet<int>();
}

/// <summary>One request: its fields, the caller's account (by session) and the reply being built.</summary>
public sealed class Call
{
	public XElement Request;
	public Account Account;
	public string Status = "ok";
	public readonly XElement Reply = new XElement("reply");

	public string this[string field]
	{
		get { return (string)Request.Element(field); }
	}

	public int Int(string field, int fallback = 0)
	{
		int value;
		return int.TryParse(this[field], out value) ? value : fallback;
	}

	public void Set(string field, object value)
	{
		Reply.Add(new XElement(field, value));
	}

	public void Refuse()
	{
		Status = "refused";
	}
}

public partial class GameServer : IDisposable
{
	private readonly HttpListener listener = new HttpListener();
	private readonly Dictionary<string, MethodInfo> handlers = new Dictionary<string, MethodInfo>();
	public readonly List<Account> Accounts = new List<Account>();
	public readonly Dictionary<string, Account> Sessions = new Dictionary<string, Account>();
	public readonly object Lock = new object();
	public readonly string Url;

	public GameServer(int port = 0)
	{
		if (port == 0)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		Url = "http://127.0.0.1:" + port + "/";
		foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
		{
			CommandAttribute command = method.GetCustomAttribute<CommandAttribute>();
			if (command != null)
			{
				handlers[command.Name] = method;
			}
		}
		DefaultCalendar();
		listener.Prefixes.Add(Url);
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	/// <summary>Answers one request document; the HTTP side only carries it.</summary>
	public string Handle(string requestXml)
	{
		Call call = new Call();
		try
		{
			call.Request = XElement.Parse(requestXml);
			string session = (string)call.Request.Attribute("session");
			MethodInfo handler;
			lock (Lock)
			{
				if (session != null)
				{
					Sessions.TryGetValue(session, out call.Account);
				}
				if (!handlers.TryGetValue((string)call.Request.Attribute("command") ?? "", out handler) || (session != null && call.Account == null))
				{
					call.Status = "error";
				}
				else
				{
					handler.Invoke(this, new object[] { call });
				}
			}
		}
		catch (Exception)
		{
			call.Status = "error";
		}
		call.Reply.SetAttributeValue("status", call.Status);
		return call.Reply.ToString(SaveOptions.DisableFormatting);
	}

	private void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			ThreadPool.QueueUserWorkItem(_ => Answer(context));
		}
	}

	private void Answer(HttpListenerContext context)
	{
		try
		{
			string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
			byte[] answer = Encoding.UTF8.GetBytes(Handle(body));
			context.Response.KeepAlive = false;
			context.Response.ContentType = "text/xml";
			context.Response.OutputStream.Write(answer, 0, answer.Length);
			context.Response.Close();
		}
		catch (Exception)
		{
			// The client went away.
		}
	}

	public void Dispose()
	{
		listener.Close();
	}
}
}
