/*
 * Pairs a protocol service level with brushes for drawing it: the default constructor uses black
 * on white, the other converts the level's ARGB values through Colours.
 */
using System.Windows.Media;
using EvveRen.Utils.Colours;
using Protocol.Data;

namespace ViewModels.Trips.Boards.Common
{
    public class ServiceLevel
	{
		public Protocol.Data.ServiceLevel RawServiceLevel { get; set; } = new Protocol.Data.ServiceLevel();
		/// <summary>
		/// Neither constructor sets Name.
		/// </summary>
		public string Name = null;
		public SolidColorBrush Foreground;
		public SolidColorBrush Background;

		public ServiceLevel()
		{
			Foreground = new SolidColorBrush(Colors.Black);
			Background = new SolidColorBrush(Colors.White);
		}

		public ServiceLevel(Protocol.Data.ServiceLevel s)
		{
			RawServiceLevel = s;
			Foreground = Colours.ArgbToSolidColorBrush(s.ForegroundARGB);
			Background = Colours.ArgbToSolidColorBrush(s.BackgroundARGB);
		}
	}
}
