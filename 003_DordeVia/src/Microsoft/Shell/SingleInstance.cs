using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// Window messages seen by NativeMethods.MessageHandler.
    /// </summary>
    internal enum WM
    {
        NULL = 0x0000,
        CLOSE = 0x0010,
        ACTIVATEAPP = 0x001C,
        COPYDATA = 0x004A,
    }

    /// <summary>
    /// Lets one instance of the application run per user. The first instance holds a named mutex and
    /// listens on a named pipe; a later launch sends its command line there and ends, and the first
    /// instance hands the arguments to ISingleInstanceApp.SignalExternalCommandLineArgs.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex SingleInstanceMutex;
        private static string PipeName;
        private static Thread ListenThread;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string Name = uniqueName + ":" + Environment.UserName;
            PipeName = Name + ":Args";

            SingleInstanceMutex = new Mutex(true, Name, out bool FirstInstance);

            if (FirstInstance)
            {
                ListenThread = new Thread(Listen) { IsBackground = true, Name = "SingleInstance" };
                ListenThread.Start();
            }
            else
                SignalFirstInstance(NativeMethods.CommandLineToArgvW(Environment.CommandLine));

            return FirstInstance;
        }

        public static void Cleanup()
        {
            if (SingleInstanceMutex != null)
            {
                try
                {
                    SingleInstanceMutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                    // Not owned by this instance
                }
                SingleInstanceMutex.Close();
                SingleInstanceMutex = null;
            }
        }

        /// <summary>
        /// Sends this launch's arguments (without the program path) to the first instance, one per
        /// line.
        /// </summary>
        private static void SignalFirstInstance(IList<string> args)
        {
            try
            {
                using NamedPipeClientStream Client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out);
                Client.Connect(2_000);
                using StreamWriter Writer = new StreamWriter(Client);
                foreach (string Arg in args.Skip(1))
                    Writer.WriteLine(Arg);
            }
            catch (Exception)
            {
                // The first instance is not listening (yet); the arguments are dropped
            }
        }

        private static void Listen()
        {
            while (true)
            {
                try
                {
                    using NamedPipeServerStream Server = new NamedPipeServerStream(PipeName, PipeDirection.In);
                    Server.WaitForConnection();

                    List<string> Args = new List<string>();
                    using StreamReader Reader = new StreamReader(Server);
                    string Line;
                    while ((Line = Reader.ReadLine()) != null)
                        Args.Add(Line);

                    Application.Current?.Dispatcher.BeginInvoke(new Action(() => (Application.Current as TApplication)?.SignalExternalCommandLineArgs(Args)));
                }
                catch (Exception)
                {
                    return;
                }
            }
        }
    }
}
