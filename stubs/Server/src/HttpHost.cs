// Stand-in server, HTTP part: a plain HTTP/1.1 listener on 127.0.0.1 that takes the client's
// POST Actions/xyzzy.ajax/<Action>?Auth=<token> requests and answers each with the status and JSON
// that its answer function gives for (action, auth token, request body).
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Server
{
	public class HttpHost
	{
		public const string ACTIONS_PATH = "/Actions/xyzzy.ajax/";

		private readonly Func<string, string, string, (int Status, string Json)> Answer;
		private TcpListener Listener;

		public HttpHost(Func<string, string, string, (int Status, string Json)> answer) => Answer = answer;

		/// <summary>
		/// Listens on 127.0.0.1:port (0 = any free port) and returns the port in use.
		/// </summary>
		public int Start(int port)
		{
			Listener = new TcpListener(IPAddress.Loopback, port);
			Listener.Start();
			Task.Run(async () =>
			{
				while (true)
				{
					TcpClient Client;
					try { Client = await Listener.AcceptTcpClientAsync(); }
					catch { return; }                                          // Stopped
					_ = Task.Run(() => Serve(Client));
				}
			});
			return ((IPEndPoint)Listener.LocalEndpoint).Port;
		}

		public void Stop() => Listener?.Stop();

		private void Serve(TcpClient client)
		{
			using (client)
			using (NetworkStream Stream = client.GetStream())
			{
				client.ReceiveTimeout = 30_000;

				// Request line and headers, up to the blank line
				var Head = new StringBuilder();
				while (!Head.ToString().EndsWith("\r\n\r\n"))
				{
					int B = Stream.ReadByte();
					if (B < 0) return;
					Head.Append((char)B);
				}
				string[] Lines = Head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None);
				string Target = Lines[0].Split(' ')[1];

				int Length = 0;
				foreach (string Line in Lines.Skip(1).Where(l => l.Contains(':')))
				{
					string Name = Line.Substring(0, Line.IndexOf(':')).Trim(), Value = Line.Substring(Line.IndexOf(':') + 1).Trim();
					if (Name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
						Length = int.Parse(Value);
					else if (Name.Equals("Expect", StringComparison.OrdinalIgnoreCase) && Value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
						Write(Stream, "HTTP/1.1 100 Continue\r\n\r\n");
				}

				byte[] Body = new byte[Length];
				for (int Read = 0, N; Read < Length; Read += N)
					if ((N = Stream.Read(Body, Read, Length - Read)) == 0) return;

				int Q = Target.IndexOf('?');
				string Path = Q < 0 ? Target : Target.Substring(0, Q);
				string Auth = (Q < 0 ? "" : Target.Substring(Q + 1)).Split('&').Where(p => p.StartsWith("Auth=")).Select(p => Uri.UnescapeDataString(p.Substring(5))).FirstOrDefault() ?? "";

				(int Status, string Json) Reply;
				try
				{
					Reply = Path.StartsWith(ACTIONS_PATH) ? Answer(Path.Substring(ACTIONS_PATH.Length), Auth, Encoding.UTF8.GetString(Body)) : (404, "");
				}
				catch (Exception E)
				{
					Console.WriteLine($"{Path}: {E.Message}");
					Reply = (500, "");
				}

				byte[] Out = Encoding.UTF8.GetBytes(Reply.Json ?? "");
				Write(Stream, $"HTTP/1.1 {Reply.Status} {(HttpStatusCode)Reply.Status}\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: {Out.Length}\r\nConnection: close\r\n\r\n");
				Stream.Write(Out, 0, Out.Length);
			}
		}

		private static void Write(NetworkStream stream, string text)
		{
			byte[] Bytes = Encoding.ASCII.GetBytes(text);
			stream.Write(Bytes, 0, Bytes.Length);
		}
	}
}
