/*
 * Holds the text brush, background brush and name used to draw a service level, either black on
 * white or from a ServiceLevel's ARGB colours.
 */
namespace ViewModels.RateWizard
{
	public class DisplayServiceLevel
	{
		public System.Windows.Media.SolidColorBrush Foreground;
		public System.Windows.Media.SolidColorBrush Background;
		public string Name = "";

		public DisplayServiceLevel()
		{
			Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
			Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
		}

		/// <summary>
		/// Name keeps its empty default here; only the two colours are taken from s.
		/// </summary>
		public DisplayServiceLevel(Protocol.Data.ServiceLevel s)
		{
			Foreground = EvveRen.Utils.Colours.Colours.ArgbToSolidColorBrush(s.ForegroundARGB);
			Background = EvveRen.Utils.Colours.Colours.ArgbToSolidColorBrush(s.BackgroundARGB);
		}
	}
}
