/*
 * Starts the WPF application only if it is the first instance under its single-instance name,
 * reports unhandled UI-thread exceptions in an error dialog, and releases the single-instance
 * registration after Run returns.
 */
using System;
using System.Windows;
using Microsoft.Shell;
using ViewModels;

namespace DordeVia
{
    public partial class Program : Application, ISingleInstanceApp
    {
        [STAThread]
        public static void Main()
        {
            if (SingleInstance<Program>.InitializeAsFirstInstance("IDS Client"))
            {
                var application = new Program();

                application.DispatcherUnhandledException += (_, e) =>
                {
                    // Marking the exception handled keeps the application running after the
                    // dialog.
                    e.Handled = true;

                    Globals.Dialogs.Error(e.Exception.ToString());
                };

                application.InitializeComponent();
                application.Run();

                // Allow only single instance of application. 

                SingleInstance<Program>.Cleanup();
            }
        }
    }
}
