/*
 * Works out a due-time badge from a service level's warning, critical and beyond thresholds:
 * BuildCondition compares the current time to the due time and sets Text to WARN, CRITICAL, LATE
 * or BEYOND with matching brushes. Each property set raises PropertyChanged, so bound views
 * follow. The constructor runs BuildCondition once; later calls re-evaluate against the current
 * clock.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using Protocol.Data;
using Utils;
using JetBrains.Annotations;

namespace ViewModels.Trips.Boards.Common
{
    public class DueTimeCondition : INotifyPropertyChanged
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
	    
		public DueTimeCondition(Protocol.Data.ServiceLevel s, DateTimeOffset? dueTime)
		{
			_ServiceLevel = s;
			// A null due time becomes MinValue, already past, so whenever the beyond threshold is
			// in use it evaluates to BEYOND.
			_DueTime = dueTime ?? DateTimeOffset.MinValue;
			BuildCondition();
		}
		#endregion

		public void BuildCondition()
		{
			var warningMinutes = -1;
			var criticalMinutes = -1;
			// -1 marks a threshold as unused; a threshold is read only when its TimeSpan Hours
			// component is 0, so 45 minutes gives 45 while 2 hours leaves -1.
			var beyondMinutes = -1;

			// check for zero values and adjust times if we find those zero values
			if (_ServiceLevel.WarningHours.Hours == 0) warningMinutes = (int) _ServiceLevel.WarningHours.TotalMinutes;
			if (_ServiceLevel.CriticalHours.Hours == 0) criticalMinutes = (int) _ServiceLevel.CriticalHours.TotalMinutes;
			if (_ServiceLevel.BeyondHours.Hours == 0) beyondMinutes = (int) _ServiceLevel.BeyondHours.TotalMinutes;

			// With no usable threshold this returns before touching Text or the brushes, so they
			// keep their earlier values.
			if (warningMinutes <= -1 && criticalMinutes <= -1 && beyondMinutes <= -1) return;

			var currentTime = DateTimeOffset.Now;
			var placedDueTimeCondition = false;

			// Check if we are in the WARNING or CRITICAL time window service levels
			if (warningMinutes > -1 && criticalMinutes > -1)
			{
				// Example: warning 60, critical 30, due in 45 minutes: now+60 reaches the due time
				// and now+30 does not, so WARN.
				if (currentTime.AddMinutes(warningMinutes) >= _DueTime && currentTime.AddMinutes(criticalMinutes) < _DueTime)
				{
					placedDueTimeCondition = true;
					Text = "WARN";
					Foreground = Brushes.DarkGoldenrod;
					Background = Brushes.White;
				}
			}

			// Check if we are in the CRITICAL and LATE time window service levels
			if (!placedDueTimeCondition && criticalMinutes > -1 && beyondMinutes > -1)
			{
				// Example: critical 30, due in 20 minutes: now+30 reaches the due time and now is
				// still before it, so CRITICAL.
				if (currentTime.AddMinutes(criticalMinutes) >= _DueTime && currentTime < _DueTime)
				{
					placedDueTimeCondition = true;
					Text = "CRITICAL";
					Foreground = Brushes.DarkOrange;
					Background = Brushes.White;
				}
			}

			// Check if we are in the LATE and BEYOND service levels thresholds
			if (!placedDueTimeCondition && beyondMinutes > -1)
			{
				if (currentTime >= _DueTime)
				{
					// Example: beyond 15, due 10 minutes ago gives LATE; due 20 minutes ago gives
					// BEYOND.
					if (currentTime < _DueTime.AddMinutes(beyondMinutes))
					{
						Text = "LATE";
						Foreground = Brushes.DarkRed;
						Background = Brushes.White;
					}
					else if (currentTime >= _DueTime.AddMinutes(beyondMinutes))
					{
						Text = "BEYOND";
						Foreground = Brushes.Red;
						Background = Brushes.White;
					}
				}
			}
		}

		#region Data

		#region Private

		private SolidColorBrush _Background = Brushes.Transparent;
		private SolidColorBrush _Foreground = null;
		private string _Text = null;

		private DateTimeOffset _DueTime;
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
