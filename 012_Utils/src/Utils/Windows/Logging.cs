using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Utils.Windows
{
	// https://stackoverflow.com/questions/31054139/redirect-console-output-to-a-text-file-while-debugging
	public partial class Logging : IDisposable
	{
		#region Public Constants

		public const string LOG_FILE_NAME = "Ids2ClientLog.Txt";
		public const string LOG_FILE_SEARCH_PATTERN = "*-" + LOG_FILE_NAME;
		public const string IDS = "Ids";
		public const string DATE_TIME_FORMAT = "yyyy-MM-dd-hh-mm-ss";

		public const uint RETENTION_DAYS = 30;

		#endregion Public Constants

		#region Private Fields

		private readonly TextWriter OldOutput;

		private LogWriter Writer;

		#endregion Private Fields


		#region Public Properties

		public Action<Exception> OnUnhandledException;

		/// <summary>
		/// Returns the content of the log file.
		/// It's the complete log of the current run.
		/// </summary>
		public string Log => Writer?.Log ?? "";

		#endregion Public Properties

		#region Public Constructors

		/// <summary>
		/// Opens a log file at the certain folder with logFileName.
		/// </summary>
		public Logging(string logFileName = LOG_FILE_NAME, uint retentionDays = RETENTION_DAYS)
		{
			// Logs live in an "Ids" subfolder of the user's documents folder, created here if
			// absent.
			string DocsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), IDS);
			Directory.CreateDirectory(DocsDir);

			// Remove old logfiles.
			Task.Run(() =>
			{
				DateTime now = DateTime.Now;
				long RetentionTicks = new TimeSpan((int)retentionDays, 0, 0, 0).Ticks;

				string[] Logs = Directory.GetFiles(DocsDir, LOG_FILE_SEARCH_PATTERN);
				foreach (string log in Logs)
				{
					string Name = Path.GetFileName(log);
					// The date prefix is everything before the last dash, e.g.
					// "2020-01-31-Ids2ClientLog.Txt" gives "2020-01-31"; a file name containing
					// dashes in its own suffix would not parse and is skipped.
					int Index = Name.LastIndexOf('-');
					if (Index > 0)
					{
						string DateString = Name.Substring(0, Index);
						try
						{
							DateTime Date = DateTime.ParseExact(DateString, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
							// Compares against the file date at midnight, so a 30 day retention
							// removes files dated more than 30 whole days before now.
							if ((now - Date).Ticks > RetentionTicks)
								File.Delete(log);
						}
						catch { }
					}
				}
			});

			// https://stackoverflow.com/questions/9026064/what-is-the-difference-between-datetime-now-and-datetime-today
			String LogFile = Path.Combine(DocsDir, $"{DateTime.Now:yyyy-MM-dd}-{logFileName}");
			// Kept so Dispose can restore the console and LogWriter can still echo to it.
			OldOutput = Console.Out;
			Console.SetOut(Writer = new LogWriter(LogFile, OldOutput));

			AppDomain.CurrentDomain.UnhandledException += (object e, UnhandledExceptionEventArgs args) =>
			{
				if (Writer != null)
				{
					Exception E = (Exception)args.ExceptionObject;
					Console.WriteLine("Unhandled exception : " + E.Message);
					string terminating = args.IsTerminating ? "Yes" : "No";
					Console.WriteLine("Application terminated: " + terminating);
					// Flushes before any close so the exception text reaches the file even if the
					// process ends.
					Writer.Flush();
					// The callback runs on a pool thread while this handler sleeps, bounding how
					// long it may run before a terminating process exits.
					Task.Run(() =>
					{
						OnUnhandledException?.Invoke(E);
					});
					// give the OnUnhandledException some time to execute
					Thread.Sleep(5000);
					// Closed after the callback's time, as the callback writes to the log and
					// reads it for the crash report.
					if (args.IsTerminating)
						Writer.Close();
				}
					
			};
		}

		public static void WriteLogLine(
			string message,
			string methodName,
			string className)
		{
			var tms = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ffff");
			var n = $"{tms}; {message}; Method:{methodName}; Class:{className}";
			Console.WriteLine(n);
		}

		/*
		 * https://docs.microsoft.com/en-us/dotnet/csharp/language-reference/attributes/caller-information
		 * 
		 * By using the methods in this example to emit tracing,
		 * error, and debugging information,
		 * you can easily find errors and easily diagnose your code.
		 * [CallerMemberName] is especially useful for tracing and diagnostics.
		 * You do not have to specify the name of the member as a string argument,
		 * which prevents errors that are caused when the name is misspelled.
		 * By using [CallerLineNumber], you do not have to pass the LineNumber
		 * between methods to complete a call stack.
		 * Conditional debugging and release build tracing is facilitated by using
		 * [CallerFilePath].You can isolate compiler information based on the
		 * build version, such as for a debug, minimum version, or release build.
		 * For more information, see #if(C ++ Reference).
		 */

		public static void WriteLogLine(
			string message,
			[CallerMemberName] string memberName = "",
			[CallerLineNumber] int sourceLineNumber = 0,
			[CallerFilePath] string sourceFilePath = "")
		{
			// Keeps only the file name after the last backslash; a path without one stays
			// unchanged because the index becomes 0.
			sourceFilePath = sourceFilePath.Substring(sourceFilePath.LastIndexOf('\\') + 1);
			var tms = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ffff");
			var n = $"{tms}; {message}; Method:{memberName}; File:{sourceFilePath}; Line:{sourceLineNumber}";

			// Gives up silently after ten failed attempts about 100 ms apart, so logging never
			// throws to the caller.
			var RetryCount = 10;

			while (RetryCount > 0)
			{
				try
				{ 
					Console.WriteLine(n);
				}
				catch
				{
					// Writing the log line can fail if the log file or console is not available.
					// This is a workaround to not break the application.
					Thread.Sleep(100);
					RetryCount--;
					continue;
				}
				break;
			}
		}

		public static void WriteLogLine(Exception e,
			[CallerMemberName] string memberName = "",
			[CallerLineNumber] int sourceLineNumber = 0,
			[CallerFilePath] string sourceFilePath = "")
		{
			// Writes the outer message first, then each inner exception in turn.
			while(e != null)
			{
				WriteLogLine(e.Message, memberName, sourceLineNumber, sourceFilePath);
				e = e.InnerException;
			}
		}

		#endregion Public Constructors

		#region Public Methods
		/// <summary>
		/// Closes the log file and restores the previous console output.
		/// </summary>
		public void Dispose()
		{
			Writer?.Close();
			// Restores the console even though Writer remains referenced; later writes through it
			// go to a closed stream.
			Console.SetOut(OldOutput);
		}
		#endregion Public Methods
	}
}
