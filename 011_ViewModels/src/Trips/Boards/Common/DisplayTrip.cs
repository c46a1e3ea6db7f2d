using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using JetBrains.Annotations;
using Protocol.Data;

namespace ViewModels.Trips.Boards.Common
{
	/// <summary>
	/// A trip as the boards, searches and shipment entry show it: the protocol trip plus a display
	/// status, the ready/due conditions of its service level and row display state.
	/// </summary>
	public class DisplayTrip : Trip, INotifyPropertyChanged
	{
		/// <summary>
		/// Numbered like Protocol.Data.STATUS, so the two convert by number; the states after
		/// UNKNOWN exist only on the screens.
		/// </summary>
		public enum STATUS : sbyte
		{
			UNSET = 0, NEW, ACTIVE, DISPATCHED, PICKED_UP, DELIVERED, VERIFIED, POSTED, INVOICED, SCHEDULED, FINALISED, DELETED, LIMBO, UNKNOWN,
			PAID, UNPICKUPABLE, UNDELIVERABLE, UNDELIVERABLE_NEW, RETURNED
		}

		public static DisplayTrip Empty => new DisplayTrip();

		public static SolidColorBrush SelectedBackground = Brushes.LightBlue;
		public static SolidColorBrush SelectedForeground = Brushes.Black;

		/// <summary>
		/// An undelivered trip shows as undeliverable; one sent back to new or active shows as a new
		/// undeliverable trip. Every other status keeps its number.
		/// </summary>
		public static STATUS ToDisplayTripStatus(Protocol.Data.STATUS status, STATUS1 status1)
		{
			if ((status1 & STATUS1.UNDELIVERED) != 0)
				return status <= Protocol.Data.STATUS.ACTIVE ? STATUS.UNDELIVERABLE_NEW : STATUS.UNDELIVERABLE;
			return (STATUS)status;
		}

		public DisplayTrip()
		{
			ServiceLevelColours = new ServiceLevel();
		}

		public DisplayTrip(Trip t, ServiceLevel serviceLevel) : base(t)
		{
			Signatures = t.Signatures;
			Ok = t.Ok;
			ServiceLevelColours = serviceLevel ?? new ServiceLevel();
			Status = ToDisplayTripStatus(t.Status1, t.Status2);
			ReadyTimeCondition = new ReadyTimeCondition(ServiceLevelColours.RawServiceLevel, t.ReadyTime);
			DueTimeCondition = new DueTimeCondition(ServiceLevelColours.RawServiceLevel, t.DueTime);
		}

		public DisplayTrip(DisplayTrip t) : this(t, t.ServiceLevelColours)
		{
			Status = t.Status;
			IsVisible = t.IsVisible;
			DetailsVisible = t.DetailsVisible;
			DisplayWeight = t.DisplayWeight;
		}

		[JsonIgnore]
		public ServiceLevel ServiceLevelColours { get; set; }

		[JsonIgnore]
		public SolidColorBrush ServiceLevelForeground => ServiceLevelColours.Foreground;
		[JsonIgnore]
		public SolidColorBrush ServiceLevelBackground => ServiceLevelColours.Background;

		private STATUS _Status;
		[JsonIgnore]
		public STATUS Status
		{
			get => _Status;
			set { _Status = value; OnPropertyChanged(); }
		}

		private bool _IsVisible = true;
		[JsonIgnore]
		public bool IsVisible
		{
			get => _IsVisible;
			set { _IsVisible = value; OnPropertyChanged(); }
		}

		private bool _DetailsVisible;
		[JsonIgnore]
		public bool DetailsVisible
		{
			get => _DetailsVisible;
			set { _DetailsVisible = value; OnPropertyChanged(); }
		}

		private string _DisplayWeight = "";
		[JsonIgnore]
		public string DisplayWeight
		{
			get => _DisplayWeight;
			set { _DisplayWeight = value; OnPropertyChanged(); }
		}

		[JsonIgnore]
		public ReadyTimeCondition ReadyTimeCondition { get; set; }
		[JsonIgnore]
		public DueTimeCondition DueTimeCondition { get; set; }

		[JsonIgnore]
		public bool PickedUp => Status == STATUS.PICKED_UP;
		[JsonIgnore]
		public bool Delivered => Status == STATUS.DELIVERED || Status == STATUS.VERIFIED;
		[JsonIgnore]
		public bool NotReceivedByDevice => !ReceivedByDevice && !ReadByDriver && Status < STATUS.PICKED_UP;
		[JsonIgnore]
		public bool DoNotSendToDriver => (Status3 & STATUS2.DONT_SEND_TO_DRIVER) != 0;

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
