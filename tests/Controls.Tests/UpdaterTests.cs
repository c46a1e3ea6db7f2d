/*
 * Tests the updater's version check against a local HTTP file server that serves chosen bytes
 * under /downloads/ and records every path requested. Each test points the static Updater.BaseUri
 * at that server, then builds an Updater. The updater's work is not awaited, so the tests wait for
 * a callback or for requests to arrive. One test serves a newer version and expects the callback,
 * the installer saved to disk, and the reseller's folder asked first. The other serves the same
 * version and expects a single request and no callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SydeLor;
using Xunit;

namespace Controls.Tests
{
	/// <summary>
	/// The updater's version check against a small file server on 127.0.0.1.
	/// </summary>
	public class UpdaterTests
	{
		/// <summary>
		/// Serves Files (path → bytes) under http://127.0.0.1:port/downloads/, 404 for anything else, and records each path asked for.
		/// </summary>
		private sealed class FileServer : IDisposable
		{
			private readonly HttpListener Listener = new HttpListener();
			public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
			public readonly List<string> Requested = new List<string>();
			public readonly string BaseUri;

			public FileServer()
			{
				// Port 0 makes the OS pick a free port; it is read and released so HttpListener
				// can bind it.
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				var port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				BaseUri = $"http://127.0.0.1:{port}/downloads";
				// The prefix covers the whole port, so requests outside /downloads still reach
				// Serve, are recorded and get a 404.
				Listener.Prefixes.Add($"http://127.0.0.1:{port}/");
				Listener.Start();
				Task.Run(Serve);
			}

			private void Serve()
			{
				while (Listener.IsListening)
				{
					HttpListenerContext context;
					// GetContext throws once Dispose closes the listener, and that ends the loop.
					try { context = Listener.GetContext(); }
					catch { return; }
					var path = context.Request.Url.AbsolutePath;
					// Requests are handled on the Serve thread, so additions to Requested are
					// locked.
					lock (Requested) Requested.Add(path);
					if (Files.TryGetValue(path, out var bytes))
						context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					else
						context.Response.StatusCode = 404;
					context.Response.Close();
				}
			}

			public void Dispose() => Listener.Close();
		}

		/// <summary>
		/// For example, 428 gives the UTF-8 byte order mark followed by "428\r\n".
		/// </summary>
		private static byte[] VersionFile(uint version) => Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(version + "\r\n")).ToArray();

		[Fact]
		public async Task NewerVersionOnTheDefaultFolderIsDownloadedAndReported()
		{
			using (var server = new FileServer())
			{
				var installer = new byte[] { 1, 2, 3, 4 };
				server.Files["/downloads/Client/Alpha/Default/CurrentVersion.txt"] = VersionFile(428);
				server.Files["/downloads/Client/Alpha/Default/IdsClientSetup.exe"] = installer;
				Updater.BaseUri = server.BaseUri;

				var reported = new TaskCompletionSource<uint>();
				// The callback completes the TaskCompletionSource, and TrySetResult does not throw
				// if it is called again.
				new Updater(427, "CurrentVersion.txt", "Client/Alpha", "IdsClientSetup.exe", (_, version) => reported.TrySetResult(version), "Pelrimex/Acme", 0);

				// A 20-second delay bounds the wait, so a missing callback fails the assert
				// instead of hanging.
				Assert.Same(reported.Task, await Task.WhenAny(reported.Task, Task.Delay(20000)));
				Assert.Equal(428u, await reported.Task);
				// The reseller's own folder is asked first; it has no file, so the Default folder is used.
				Assert.Equal("/downloads/Client/Alpha/Acme/CurrentVersion.txt", server.Requested[0]);
				var downloaded = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"Pelrimex\Software Updates\", "IdsClientSetup.exe");
				Assert.Equal(installer, File.ReadAllBytes(downloaded));
				File.Delete(downloaded);
			}
		}

		[Fact]
		public void SameVersionDownloadsNothing()
		{
			using (var server = new FileServer())
			{
				server.Files["/downloads/Client/Beta/Default/CurrentVersion.txt"] = VersionFile(427);
				Updater.BaseUri = server.BaseUri;

				var reported = false;
				new Updater(427, "CurrentVersion.txt", "Client/Beta", "IdsClientSetup.exe", (_, _) => reported = true, "Default", 0);

				// The test waits up to 20 seconds for the first request, then 500 ms more so any
				// further request or callback would be seen before the asserts.
				var deadline = DateTime.Now.AddSeconds(20);
				while (DateTime.Now < deadline && server.Requested.Count == 0)
					Thread.Sleep(50);
				Thread.Sleep(500);
				Assert.Equal(new[] { "/downloads/Client/Beta/Default/CurrentVersion.txt" }, server.Requested);
				Assert.False(reported);
			}
		}
	}
}
