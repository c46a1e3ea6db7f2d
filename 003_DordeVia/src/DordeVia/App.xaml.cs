using System.Collections.Generic;
using System.Windows;
using Microsoft.Shell;

namespace DordeVia
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : ISingleInstanceApp
	{
		/// <summary>
		/// Ignores the forwarded arguments and always reports success.
		/// </summary>
		public bool SignalExternalCommandLineArgs(IList<string> args)
		{
			return true;
		}
	}
}
