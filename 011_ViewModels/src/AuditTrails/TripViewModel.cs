/*
 * Holds a trip id and a search flag; a string argument sets the id, refreshes the flag, then runs
 * the optional audit callback.
 */
using System;
using EvraVex;
using System.Windows;
using Utils;
using XamlViewModel.Wpf;

namespace ViewModels.AuditTrails;

public class TripViewModel : ViewModelBase
{
    public string TripId
    {
        get => Get<string>(() => TripId, "");
        set => Set(() => TripId, value);
    }

    public bool EnableSearch
    {
        get => Get<bool>(() => EnableSearch);
        set => Set(() => EnableSearch, value);
    }

    public Action ExecuteAuditTrip = null!;

    public override void OnArgumentChange(object arg)
    {
        base.OnArgumentChange(arg);
        if (arg is string tripId)
        {
            TripId = tripId;
            WhenTripIdChanges();
            // Runs after TripId is set so the callback sees the new id; skipped while unassigned.
            ExecuteAuditTrip?.Invoke();
        }
    }

    [ViewModelsBase.AViewModelBase.DependsUpon250(nameof(TripId))]
    public void WhenTripIdChanges()
    {
        // Whitespace-only ids disable search.
        EnableSearch = TripId.Trim().IsNotNullOrWhiteSpace();
    }
}
