/*
 * Works out a ready-time badge from a service level's thresholds: BuildCondition sets Text and
 * brushes to WARN, CRITICAL, LATE or BEYOND by comparing the current time to the ready time. When
 * no window matches, the background falls back to a row stripe chosen by isOdd. The constructor
 * runs BuildCondition with isOdd false; callers re-run it to refresh against the clock or to apply
 * striping.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using JetBrains.Annotations;
using Protocol.Data;
using Utils;

namespace ViewModels.Trips.Boards.Common
{
    public class ReadyTimeCondition : INotifyPropertyChanged
	{
		#region Data

		public string Text
		{
			get => _Text;
			set
			{
				_Text = value;
				OnPropertyChanged(nameof(Text));
			}
		}

		public SolidColorBrush Foreground
		{
			get => _Foreground;
		    set
			{
				_Foreground = value;
				OnPropertyChanged(nameof(Foreground));
			}
		}

		public SolidColorBrush Background
		{
			get => _Background;
			set
			{
				_Background = value;
				OnPropertyChanged(nameof(Background));
			}
		}

		#endregion

		#region Cosntructors
	    
		public ReadyTimeCondition(Protocol.Data.ServiceLevel s, DateTimeOffset? readyTime)
		{
			_ServiceLevel = s;
			// A null ready time becomes MinValue, already past, so it shows BEYOND whenever the
			// beyond threshold is in use.
			_ReadyTime = readyTime ?? DateTimeOffset.MinValue;
			BuildCondition();
		}
		#endregion

		public void BuildCondition(bool isOdd = false)
		{
			var placedReadyTimeCondition = false;

			var warningMinutes = -1;
			var criticalMinutes = -1;
			// -1 means unused; a threshold counts only when its TimeSpan Hours component is 0,
			// e.g. 30 minutes gives 30, 1 hour 30 minutes leaves -1.
			var beyondMinutes = -1;

			// check for zero values and adjust times if we find those zero values
			if (_ServiceLevel.WarningHours.Hours == 0) warningMinutes = (int) _ServiceLevel.WarningHours.TotalMinutes;
			if (_ServiceLevel.CriticalHours.Hours == 0) criticalMinutes = (int) _ServiceLevel.CriticalHours.TotalMinutes;
			if (_ServiceLevel.BeyondHours.Hours == 0) beyondMinutes = (int) _ServiceLevel.BeyondHours.TotalMinutes;

			// This early return also skips the stripe fallback below, so the background stays as
			// it was, Transparent on the first build.
			if (warningMinutes <= -1 && criticalMinutes <= -1 && beyondMinutes <= -1) return;

			var currentTime = DateTimeOffset.Now;

			// Check if we are in the WARNING or CRITICAL time window service levels
			if (warningMinutes > -1 && criticalMinutes > -1)
			{
				// Example: warning 45, critical 15, ready in 30 minutes: now+45 reaches the ready
				// time and now+15 does not, so WARN.
				if (currentTime.AddMinutes(warningMinutes) >= _ReadyTime && currentTime.AddMinutes(criticalMinutes) < _ReadyTime)
				{
					placedReadyTimeCondition = true;
					Text = "WARN";
					Foreground = Brushes.DarkGoldenrod;
					Background = Brushes.White;
				}
			}

			// Check if we are in the CRITICAL and LATE time window service levels
			if (!placedReadyTimeCondition && criticalMinutes > -1 && beyondMinutes > -1)
			{
				// CRITICAL also needs the beyond threshold in use; e.g. critical 15, ready in 10
				// minutes gives CRITICAL.
				if (currentTime.AddMinutes(criticalMinutes) >= _ReadyTime && currentTime < _ReadyTime)
				{
					placedReadyTimeCondition = true;
					Text = "CRITICAL";
					Foreground = Brushes.DarkOrange;
					Background = Brushes.White;
				}
			}

			// Check if we are in the LATE and BEYOND service levels thresholds
			if (!placedReadyTimeCondition && beyondMinutes > -1)
			{
				if (currentTime >= _ReadyTime)
				{
					// Within beyond minutes after the ready time the badge is LATE; from then on
					// it is BEYOND.
					if (currentTime < _ReadyTime.AddMinutes(beyondMinutes))
					{
						placedReadyTimeCondition = true;
						Text = "LATE";
						Foreground = Brushes.DarkRed;
						Background = Brushes.White;
					}
					else if (currentTime >= _ReadyTime.AddMinutes(beyondMinutes))
					{
						placedReadyTimeCondition = true;
						Text = "BEYOND";
						Foreground = Brushes.Red;
						Background = Brushes.White;
					}
				}
			}

			// if no condition was placed then make sure that the colors are not left at default
			if (!placedReadyTimeCondition)
			{
				// Only the background is reset; Text and Foreground keep any earlier values. Odd
				// rows get white, even rows light gray.
				Background = isOdd ? Brushes.White : Brushes.LightGray;
			}
		}

		#region Data

		#region Private

		private SolidColorBrush _Background = Brushes.Transparent;
		private SolidColorBrush _Foreground = null;
		private string _Text = null;

		private DateTimeOffset _ReadyTime;
		private readonly Protocol.Data.ServiceLevel _ServiceLevel;

		#endregion


		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		#endregion

	}
}
