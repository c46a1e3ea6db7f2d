/*
 * View model for the trip entry page, built on the Get/Set property store and the name-keyed
 * Commands of ViewModelBase. The view assigns the help and cancel-confirmation callbacks. The new,
 * clear and save commands switch Editing, and NotEditing is kept as its inverse.
 */
using System;
using System.Windows.Input;
using AzureRemoteService;
using CommandViewModel;
using Protocol.Data;
using Utils;
using ViewModels.Trips.Boards;
using ViewModels.Trips.Boards.Common;
using XamlViewModel.Wpf;
using static Utils.Strings;

namespace ViewModels.Trips.TripEntryV2
{
internal class TripEntryV2ViewModel : ViewModelBase
{
    private const String HELP_URI = "https://docs.example/wiki/spaces/I2P/pages/638222337/How+to+Use+the+Shipment+Entry+Tab";
    public String HelpUri
    {
        get => Get<String>(() => HelpUri, HELP_URI);
    }
    public Action OnHelpAction;
    public ICommand OnHelp => Commands[nameof(OnHelp)];
    public void Execute_OnHelp()
    {
        OnHelpAction?.Invoke();
    }

    public Func<Boolean> OnConfirmCancel;
    public Boolean Editing
    {
        get => Get<Boolean>(() => Editing, false);
        set => Set(() => Editing, value);
    }
    public Boolean NotEditing
    {
        get => Get<Boolean>(() => NotEditing, true);
        set => Set(() => NotEditing, value);
    }
    [DependsUpon(nameof(Editing))]
    public void WhenEditingChanges()
    {
        // Keeps NotEditing the inverse of Editing, so Editing true gives NotEditing false.
        NotEditing = !Editing;
    }
    public Boolean TextBoxesReadonly
    {
        get => Get<Boolean>(() => TextBoxesReadonly, false);
        set => Set(() => TextBoxesReadonly, value);
    }
    public DisplayTrip EditTrip
    {
        get => Get<DisplayTrip>(() => EditTrip, DisplayTrip.Empty);
        set => Set(() => EditTrip, value);
    }
    public Boolean IsTripIdNotEditable
    {
        get => Get<Boolean>(() => IsTripIdNotEditable, true);
        set => Set(() => IsTripIdNotEditable, value);
    }
    public ICommand OnNewTrip => Commands[nameof(OnNewTrip)];
    public async void Execute_OnNewTrip()
    {
        // Because this method is async void, the page enters edit mode only after the next id
        // arrives, and any exception from the request is not returned to a caller.
        String TripId = await Azure.Client.RequestGetNextTripId();
        EditTrip = new DetailedTrip() { TripId = TripId };
        Editing = true;
    }

    public ICommand OnClear => Commands[nameof(OnClear)];
    public void Execute_OnClear()
    {
        // With no callback set, the trip clears at once. Otherwise clearing needs a non-blank trip
        // id and an OK from the user. A blank id leaves everything unchanged, and && then skips
        // calling OnConfirmCancel.
        if (OnConfirmCancel == null || (EditTrip.TripId.IsNotNullOrWhiteSpace() && OnConfirmCancel()))
        {
            EditTrip = new DetailedTrip();
            Editing = false;
        }
    }

    public Boolean OkToSave
    {
        get => Get<Boolean>(() => OkToSave, false);
        set => Set(() => OkToSave, value);
    }

    public ICommand OnSaveTrip => Commands[nameof(OnSaveTrip)];
    public void Execute_OnSaveTrip()
    {
        // This only leaves edit mode; no service call is made here.
        Editing = false;
    }
}
}
