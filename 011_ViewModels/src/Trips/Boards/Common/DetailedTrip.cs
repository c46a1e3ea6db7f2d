/*
 * Extends DisplayTrip with the text and flags that a drivers-board row binds to. Each settable
 * property here raises PropertyChanged on every set, even when the value does not change. They are
 * all JsonIgnore, so none of them is written out with the trip. Pieces and weight are formatted
 * once, in the copy constructor, and later changes to Pieces or Weight do not update these
 * strings.
 */
using Newtonsoft.Json;

namespace ViewModels.Trips.Boards.Common
{
	/// <summary>
	/// A row of the drivers board: either a driver header (DriverAndName set, expand/collapse
	/// buttons) or a trip with its pieces, weight and device flags as shown.
	/// </summary>
	public class DetailedTrip : DisplayTrip
	{
		public DetailedTrip() { }

		public DetailedTrip(DisplayTrip t) : base(t)
		{
			// The "0.##" format drops trailing zeros and keeps at most two decimals: 3 gives "3",
			// 2.5 gives "2.5" and 1.234 gives "1.23".
			PiecesAsString = t.Pieces.ToString("0.##");
			// A weight text already set in DisplayWeight is used as it stands. The raw Weight is
			// formatted only when that text is empty.
			WeightAsString = string.IsNullOrEmpty(t.DisplayWeight) ? t.Weight.ToString("0.##") : t.DisplayWeight;
		}

		private string _DriverAndName = "";
		[JsonIgnore]
		public string DriverAndName { get => _DriverAndName; set { _DriverAndName = value; OnPropertyChanged(); } }

		private string _PiecesAsString = "";
		[JsonIgnore]
		public string PiecesAsString { get => _PiecesAsString; set { _PiecesAsString = value; OnPropertyChanged(); } }

		private string _WeightAsString = "";
		[JsonIgnore]
		public string WeightAsString { get => _WeightAsString; set { _WeightAsString = value; OnPropertyChanged(); } }

		/// <summary>
		/// These My flags are separate from the computed properties inherited from DisplayTrip,
		/// such as NotReceivedByDevice and Delivered. They change only when assigned.
		/// </summary>
		private bool _MyNotReceivedByDevice;
		[JsonIgnore]
		public bool MyNotReceivedByDevice { get => _MyNotReceivedByDevice; set { _MyNotReceivedByDevice = value; OnPropertyChanged(); } }

		private bool _MyReceivedByDevice;
		[JsonIgnore]
		public bool MyReceivedByDevice { get => _MyReceivedByDevice; set { _MyReceivedByDevice = value; OnPropertyChanged(); } }

		private bool _MyReadByDriver;
		[JsonIgnore]
		public bool MyReadByDriver { get => _MyReadByDriver; set { _MyReadByDriver = value; OnPropertyChanged(); } }

		private bool _MyPickedUp;
		[JsonIgnore]
		public bool MyPickedUp { get => _MyPickedUp; set { _MyPickedUp = value; OnPropertyChanged(); } }

		private bool _MyDelivered;
		[JsonIgnore]
		public bool MyDelivered { get => _MyDelivered; set { _MyDelivered = value; OnPropertyChanged(); } }

		private bool _MyDoNotSendToDriver;
		[JsonIgnore]
		public bool MyDoNotSendToDriver { get => _MyDoNotSendToDriver; set { _MyDoNotSendToDriver = value; OnPropertyChanged(); } }

		private bool _MyEnableAccept;
		[JsonIgnore]
		public bool MyEnableAccept { get => _MyEnableAccept; set { _MyEnableAccept = value; OnPropertyChanged(); } }

		/// <summary>
		/// Nothing here keeps MyShowExpand and MyShowCollapse opposite to each other, so the code
		/// that fills the row must set both.
		/// </summary>
		private bool _MyShowExpand;
		[JsonIgnore]
		public bool MyShowExpand { get => _MyShowExpand; set { _MyShowExpand = value; OnPropertyChanged(); } }

		private bool _MyShowCollapse;
		[JsonIgnore]
		public bool MyShowCollapse { get => _MyShowCollapse; set { _MyShowCollapse = value; OnPropertyChanged(); } }

		/// <summary>
		/// Header rows carry a driver name and no trip.
		/// </summary>
		[JsonIgnore]
		public bool IsDriverHeader => !string.IsNullOrEmpty(DriverAndName);
	}
}
