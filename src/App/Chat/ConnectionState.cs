/*
 * Keeps one chat connection at a time. Open starts a background thread that connects and then puts
 * each line it reads into a queue. Update, on the game thread, empties that queue into
 * MessageParser.Dispatch. A thread only changes shared state while its TcpClient is still the
 * current client, so a thread left over from an earlier connection cannot mark a newer one as
 * connected or closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using B;

namespace App.Chat
{
/// <summary>
/// Line connection to the chat server ("host:port" from the edition settings). A reader thread
/// queues received lines; Update hands them to MessageParser.Dispatch on the game thread.
/// </summary>
public class ConnectionState : State
{
	/// <summary>
	/// Also the lock for client, writer and connected, which the game thread and the reader thread
	/// both touch.
	/// </summary>
	private readonly Queue<string> received = new Queue<string>();

	private TcpClient client;

	private StreamWriter writer;

	private volatile bool connected;

	public bool IsConnected()
	{
		return connected;
	}

	public void Send(string line)
	{
		// Lines sent before the connection is up, or after it has dropped, are discarded without
		// notice.
		if (!connected)
		{
			return;
		}
		try
		{
			writer.Write(line + "\n");
			writer.Flush();
		}
		catch (Exception e)
		{
			DebugLog.Log(LogCat.GA, "send failed: " + e.Message);
			// A failed write closes the connection, so later sends are ignored until Reconnect.
			Disconnect();
		}
	}

	public void Reconnect()
	{
		Disconnect();
		Open();
	}

	public override void OnEnable2()
	{
		base.OnEnable2();
		Open();
	}

	public override void OnDisable2()
	{
		Disconnect();
		base.OnDisable2();
	}

	public override void Update()
	{
		base.Update();
		while (true)
		{
			string line;
			// The lock covers only the dequeue, so Dispatch runs while the reader thread can keep
			// adding lines.
			lock (received)
			{
				if (received.Count == 0)
				{
					return;
				}
				line = received.Dequeue();
			}
			MessageParser.Dispatch(line);
		}
	}

	private void Open()
	{
		string address = ConfigApp.Get<XmlAppSectionEditions>().ChatServer;
		int colon = address == null ? -1 : address.LastIndexOf(':');
		int port;
		// A missing setting, or text after the last colon that is not a number, leaves the state
		// unconnected.
		if (colon < 0 || !int.TryParse(address.Substring(colon + 1), out port))
		{
			DebugLog.Log(LogCat.GA, "no chat server address");
			return;
		}
		string host = address.Substring(0, colon);
		TcpClient tcp = new TcpClient();
		// The client is recorded before the thread starts so that the thread's identity checks can
		// see whether it is still the current one.
		client = tcp;
		Thread thread = new Thread(() => Run(tcp, host, port));
		thread.IsBackground = true;
		thread.Start();
	}

	private void Run(TcpClient tcp, string host, int port)
	{
		try
		{
			tcp.Connect(host, port);
			NetworkStream stream = tcp.GetStream();
			StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
			lock (received)
			{
				// Disconnect or Reconnect ran while connecting, so this thread leaves the shared
				// state alone.
				if (tcp != client)
				{
					return;
				}
				writer = new StreamWriter(stream, new UTF8Encoding(false));
				connected = true;
			}
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				lock (received)
				{
					received.Enqueue(line);
				}
			}
		}
		catch (Exception)
		{
		}
		// Reached on end of stream, on a read error or on a failed connect; only the current
		// connection clears the flag.
		lock (received)
		{
			if (tcp == client)
			{
				connected = false;
			}
		}
		tcp.Close();
	}

	private void Disconnect()
	{
		lock (received)
		{
			connected = false;
			if (client != null)
			{
				client.Close();
			}
			client = null;
			writer = null;
			// Lines still queued from the closed connection are dropped rather than dispatched.
			received.Clear();
		}
	}
}
}
