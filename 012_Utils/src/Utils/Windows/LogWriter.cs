using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Utils.Windows
{
	public partial class Logging
	{

		/// <summary>
		/// Tees console output: writes reach the previous console synchronously and the file later
		/// on a pool thread under the same lock.
		/// </summary>
		private class LogWriter : TextWriter
		{
			private readonly FileStream FileStream;
			private readonly TextWriter OldWriter;
			private readonly StreamWriter OutputStream;

			internal string Log
			{
				get
				{
					// The queued writes reach the file first, so the log read holds every line
					// written so far.
					Flush();
					while (true)
					{
						try
						{
							// Shares the lock with queued file writes so a flush does not
							// interleave with them.
							lock (LockObject)
							{
								OutputStream.Flush();
								FileStream.Flush();
							}
						}
						catch
						{
							// The log file might be temporarily locked by other process.
							// We wait a short time and retry.
							Thread.Sleep(100);
							continue;
						}
						break;
					}
					lock (LockObject)
					{
						var pos = FileStream.Position;
						try
						{
							// Reads the whole file from the start, including earlier runs on the same
							// day, then restores the position so appends continue at the end.
							FileStream.Position = 0;
							var len = FileStream.Length;
							var buf = new byte[len];
							FileStream.Read(buf, 0, (int)len);
							return this.Encoding.GetString(buf);
						}
						finally
						{
							FileStream.Position = pos;
						}
					}
				}
			}

			/// <summary>
			/// ASCII is used both for decoding the log here; characters outside it read back as
			/// '?'.
			/// </summary>
			public override Encoding Encoding { get; } = Encoding.ASCII;

			private readonly object LockObject = new object();

			private Task Pending = Task.CompletedTask;

			public LogWriter(string logFileName, TextWriter oldWriter)
			{
				OldWriter = oldWriter;
				// FileShare.Read lets other programs read the log while it is open but blocks a
				// second writer.
				OutputStream = new StreamWriter(FileStream = new FileStream(logFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read));
				// Appends to an existing file instead of overwriting it.
				FileStream.Seek(0, SeekOrigin.End);
			}

			public override void Write(char value)
			{
				lock (LockObject)
				{
					OldWriter.Write(value);
					OldWriter.Flush();
					// Queued file writes are chained so they run in the order they were issued.
					Pending = Pending.ContinueWith(_ =>
					{
						lock (LockObject)
						{
							try
							{
								OutputStream.Write(value);
								OutputStream.Flush();
							}
							catch { }
						}
					}, TaskScheduler.Default);
				}
			}

			public override void Write(string value)
			{
				lock (LockObject)
				{
					OldWriter.Write(value);
					OldWriter.Flush();
					Pending = Pending.ContinueWith(_ =>
					{
						lock (LockObject)
						{
							try
							{
								OutputStream.Write(value);
								OutputStream.Flush();
							}
							catch { }
						}
					}, TaskScheduler.Default);
				}
			}

			public override void WriteLine()
			{
				lock (LockObject)
				{
					OldWriter.WriteLine();
					OldWriter.Flush();
					Pending = Pending.ContinueWith(_ =>
					{
						lock (LockObject)
						{
							try
							{
								OutputStream.WriteLine();
								OutputStream.Flush();
							}
							catch { }
						}
					}, TaskScheduler.Default);
				}
			}

			public override void WriteLine(string value)
			{
				lock (LockObject)
				{
					OldWriter.WriteLine(value);
					OldWriter.Flush();
					Pending = Pending.ContinueWith(_ =>
					{
						lock (LockObject)
						{
							try
							{
								OutputStream.WriteLine(value);
								OutputStream.Flush();
							}
							catch { }
						}
					}, TaskScheduler.Default);
				}
			}

			/// <summary>
			/// Waits for every queued file write issued so far. The wait is outside the lock, which
			/// the queued writes take.
			/// </summary>
			public override void Flush()
			{
				Task Last;
				lock (LockObject)
					Last = Pending;
				Last.Wait();
			}

			public override void Close()
			{
				lock (LockObject)
				{
					// Pending queued writes that run after this are dropped by their empty catch.
					OutputStream.Close();
				}
			}
		}
	}
}
