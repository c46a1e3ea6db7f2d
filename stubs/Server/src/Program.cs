// Stand-in for the remote server, for runs and tests on this machine:
//   Server.exe [seed file] [port]      (defaults: seed.txt beside Server.exe, port 5000)
// listens on http://127.0.0.1:<port>/; start the client with /ENDPOINT=http://127.0.0.1:<port>/
using System;
using System.IO;
using System.Threading;

namespace Server
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string SeedFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.txt");
			int Port = args.Length > 1 ? int.Parse(args[1]) : 5000;

			StandInServer Server = StandInServer.FromSeed(File.ReadAllLines(SeedFile));
			Port = new HttpHost(Server.Answer).Start(Port);
			Console.WriteLine($"Listening on http://127.0.0.1:{Port}/ (client: DordeVia.exe /ENDPOINT=http://127.0.0.1:{Port}/)");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
