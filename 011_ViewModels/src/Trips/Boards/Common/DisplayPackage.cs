/*
 * Wraps a TripPackage for display: the base constructor copies the package, and DetailsVisible
 * adds a bindable flag whose changes are reported through PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using JetBrains.Annotations;
using Protocol.Data;

namespace ViewModels.Trips.Boards.Common
{
    public class DisplayPackage : TripPackage, INotifyPropertyChanged
	{
		public DisplayPackage(TripPackage p) : base(p)
		{
			
		}


		private bool _DetailsVisible;
		public bool DetailsVisible
		{
			get => _DetailsVisible;
			set
			{
				_DetailsVisible = value;
				// Notifies on every set, even when the value is unchanged.
				OnPropertyChanged();
			}
		}


		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
