/*
 * Entry point: runs the WPF App only if this is the first instance for the "IDS2A_CLIENT" key and
 * otherwise returns at once. It sets up a log whose crash handler prints the exception, sends a
 * crash report and pauses. Exceptions that escape app.Run go to that handler. Shutdown writes a
 * closing line, disposes the log and calls the single-instance cleanup, using nested finally
 * blocks.
 */
using System;

using AzureRemoteService;

using Ids;

using Protocol.Data;

using Utils.Windows;
using Thread = System.Threading.Thread;


namespace DordeVia
{
	public class Startup
	{
		private static Logging Log;

		[STAThread]
		public static void Main()
		{
			if (Microsoft.Shell.SingleInstance<App>.InitializeAsFirstInstance("IDS2A_CLIENT"))
			{
#pragma warning disable CA2000
				App app = new App();
#pragma warning restore CA2000

				app.InitializeComponent();

				if (app.Dispatcher != null)
				{
					// Leaving Handled false lets dispatcher exceptions escape app.Run into the
					// catch below.
					app.Dispatcher.UnhandledException += (_, args) =>
														 {
															 args.Handled = false;
														 };
				}

				// Set info and crash logging
				Log = new Logging("Ids2ClientLog.Txt", 30)
				{
					OnUnhandledException = exception => 
					{
						Console.WriteLine(exception.Message);
						Console.WriteLine(exception.StackTrace);

						Exception exceptionInnerException = exception.InnerException;

						if (exceptionInnerException != null)
						{
							if (exceptionInnerException is AggregateException aggregateException)
							{
								foreach (Exception innerException in aggregateException.Flatten().InnerExceptions)
								{
									Console.WriteLine(innerException.Message);
								}
							} else Console.WriteLine(exceptionInnerException.Message);
						}

						// Send the crash log to the servers
						Azure.Client.RequestClientCrashLog(new CrashReport
														   {
															   CrashData = Log?.Log ?? "",
															   TimeZone = (sbyte)DateTimeOffset.Now.Offset.Hours,
															   Account = Globals.Login.Account,
															   User = Globals.Login.UserName
														   });

						// RequestClientCrashLog is not awaited here, and the report's TimeZone
						// carries whole hours only (a +05:30 offset sends 5); the 5 s sleep holds
						// this thread before the handler returns.
						Thread.Sleep(5_000);
					}
				};
				
				try
				{
					app.Run();
				}
				catch (Exception e)
				{
					Log.OnUnhandledException?.Invoke(e);
				}
				finally
				{
					try
					{
						Logging.WriteLogLine("Shutting down\r\n___________________________________\r\n");

						Thread.Sleep(500);

						Log.Dispose();
					}
					finally
					{
						// The inner finally makes the single-instance cleanup run even if logging
						// or disposal throws.
						Microsoft.Shell.SingleInstance<App>.Cleanup();
					}
				}
			}
		}
	}
}
