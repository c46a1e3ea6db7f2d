/*
 * Loads the server's preferences into an observable list of DisplayPreferences wrappers, tracks
 * which ones the user edits, and sends only those back on save. Items is what the page shows and
 * edits. OrigItems is the snapshot rebuilt after each load and save, and Cancel restores from it.
 * Edits reach DictChangedPreferences directly from the page and through each wrapper's value
 * setters, which queue the wrapper as SelectedPreferences, the property that
 * WhenSelectedPreferencesChanges is marked to depend on. ArePendingChangesBool records whether
 * unsaved edits exist and is cleared by Execute_Save and Execute_Cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AzureRemoteService;
using Ids;
using EvveRen.Virtualisation;
using Protocol.Data;
using Utils.Windows;
using XamlViewModel.Wpf;

namespace ViewModels.Settings
{
    /// <summary>
    /// Wraps a Preference for display, hiding Enabled and each typed value behind setters that also
    /// make this wrapper the owner's SelectedPreferences; code that holds it as a plain Preference
    /// reaches the base members and skips that step.
    /// </summary>
    public class DisplayPreferences : Preference
    {
        private static SolidColorBrush? _IdsSolidColorBrush;
        /// <summary>
        /// Both brushes are looked up in Globals.Dictionary on first use, then cached in static
        /// fields shared by every wrapper.
        /// </summary>
        private static SolidColorBrush IdsSolidColorBrush => (_IdsSolidColorBrush ?? (_IdsSolidColorBrush = Globals.Dictionary.AsSolidColorBrush("IdsOptionsBrush")));

        private static SolidColorBrush? _DefaultColorBrush;
        private static SolidColorBrush DefaultColorBrush => _DefaultColorBrush ?? (_DefaultColorBrush = Globals.Dictionary.AsSolidColorBrush("IdsOptionsTextBrush"));

        private readonly SettingsViewModel Owner;

        public new bool Enabled
        {
            get => base.Enabled;
            set
            {
                base.Enabled = value;

                SetCurrent();
            }
        }

        public new string StringValue
        {
            get => base.StringValue;
            set
            {
                base.StringValue = value;
                SetCurrent();
            }
        }
        public new int IntValue
        {
            get => base.IntValue;
            set
            {
                base.IntValue = value;
                SetCurrent();
            }
        }
        public new DateTimeOffset DateTimeValue
        {
            get => base.DateTimeValue;
            set
            {
                base.DateTimeValue = value;
                SetCurrent();
            }
        }
        public new decimal DecimalValue
        {
            get => base.DecimalValue;
            set
            {
                base.DecimalValue = value;
                SetCurrent();
            }
        }

        /// <summary>
        /// DataType chooses the editor a row shows: 0 bool, 1 string, 2 int, 3 decimal, 4
        /// date-time, 5 label, 6 edit; any other value leaves every Show flag false.
        /// </summary>
        public bool ShowBool => DataType == 0;
        public bool ShowString => DataType == 1;
        public bool ShowInt => DataType == 2;
        public bool ShowDecimal => DataType == 3;
        public bool ShowDateTime => DataType == 4;
        public bool ShowLabel => DataType == 5;
        public bool ShowEdit => DataType == 6;

        /// <summary>
        /// IdsOnly rows and label rows are bold; IdsOnly rows also take the IdsOptionsBrush colour.
        /// </summary>
        public FontWeight Bold => IdsOnly || ShowLabel ? FontWeights.Bold : FontWeights.Normal;

        public SolidColorBrush Colour => IdsOnly ? IdsSolidColorBrush : DefaultColorBrush;

        internal DisplayPreferences(SettingsViewModel owner, Preference preference) : base(preference) => Owner = owner;

        /// <summary>
        /// InvokeAsync queues the assignment on the dispatcher, so SelectedPreferences changes
        /// after the setter returns rather than inside it.
        /// </summary>
        private void SetCurrent() => ViewModelBase.Dispatcher.InvokeAsync(()
            => Owner.SelectedPreferences = this);
    }

    /// <summary>
    /// The collection class holds everything together.
    /// </summary>
    public class DisplayPreferencesCollection : AsyncObservableCollection<DisplayPreferences>
    {
        private readonly SettingsViewModel Owner;

        public DisplayPreferencesCollection(SettingsViewModel owner) => Owner = owner;

        /// <summary>
        /// Because C# prefers an applicable overload declared in the derived class, adding a
        /// DisplayPreferences also lands here, so each Add creates a new wrapper around the given
        /// item.
        /// </summary>
        public void Add(Preference preference) => base.Add(new DisplayPreferences(Owner, preference));
    }

    public class SettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by SetView from the page; CheckForTextBoxChanges does nothing while it is null.
        /// </summary>
        public Settings View = null;

        public DisplayPreferencesCollection Items
        {
            // Backed by the base class's Get/Set store, with a new empty collection owned by this
            // view model as the fallback value.
            get => Get(() => Items, new DisplayPreferencesCollection(this));
            set => Set(() => Items, value);
        }

        public DisplayPreferencesCollection OrigItems
        {
            get => Get(() => OrigItems, new DisplayPreferencesCollection(this));
            set => Set(() => OrigItems, value);
        }

        public DisplayPreferences SelectedPreferences
        {
            get => Get(() => SelectedPreferences, new DisplayPreferences(this, new Preference()));
            set => Set(() => SelectedPreferences, value);
        }

        public string HelpUri => Get(() => HelpUri, "https://wiki.example/spaces/I2P/pages/649429095/How+to+Edit+Preferences");

        /// <summary>
        /// As async void it runs unawaited. Items is replaced with an empty collection before the
        /// server call and filled once the reply arrives. In design mode no request is made, and a
        /// null reply is treated as empty.
        /// </summary>
        protected override async void OnInitialised()
        {
            base.OnInitialised();

            DisplayPreferencesCollection NewItems = Items = new DisplayPreferencesCollection(this);

            Preferences Prefs = !IsInDesignMode ? await ((IdsClient)Azure.Client).RequestPreferences() : new Preferences();

            foreach (Preference Preference in Prefs ?? new Preferences())
            {
                Logging.WriteLogLine("Loading Preference: " + Preference.Description);

                // A duplicate description is logged and kept out of DictPreferences but still
                // added to Items, so two rows can share a description.
                if (!DictPreferences.ContainsKey(Preference.Description))
                    DictPreferences.Add(Preference.Description, Preference);
                else
                    Logging.WriteLogLine("ERROR - Skipping Preference: " + Preference.Description + " already found");

                NewItems.Add(Preference);
            }

            // Snapshot for Execute_Cancel, taken after loading; each entry is a new wrapper built
            // from the loaded item.
            OrigItems = new DisplayPreferencesCollection(this);
            foreach (DisplayPreferences Pref in Items)
                OrigItems.Add(Pref);

            Logging.WriteLogLine("OrigItems.Count: " + OrigItems.Count);
        }

        /// <summary>
        /// Anytime the selected preferences changes it's changed 
        /// </summary>
        [DependsUpon250(nameof(SelectedPreferences))]
        public void WhenSelectedPreferencesChanges()
        {
            ArePendingChangesBool = true;
            Logging.WriteLogLine("Preference changed: " + SelectedPreferences.Description);
            // The indexer adds or replaces, so the entry for each description holds the latest
            // selected wrapper.
            DictChangedPreferences[SelectedPreferences.Description] = SelectedPreferences;
        }

        public void SetView(Settings settings) => View = settings;

        /// <summary>
        /// Keeps the first Preference loaded under each description.
        /// </summary>
        private readonly Dictionary<string, Preference> DictPreferences = new Dictionary<string, Preference>();

        public readonly Dictionary<string, Preference> DictChangedPreferences = new Dictionary<string, Preference>();

        public bool ArePendingChangesBool
        {
            get => Get(() => ArePendingChangesBool, false);
            set => Set(() => ArePendingChangesBool, value);
        }

        [DependsUpon(nameof(ArePendingChangesBool))]
        public string ArePendingChangesString
        {
            get
            {
                // Returns Visibility names as text: "Visible" while changes are pending,
                // "Collapsed" otherwise.
                string S = "Collapsed";
                if (ArePendingChangesBool)
                    S = "Visible";
                return S;
            }
        }


        [DependsUpon(nameof(ArePendingChangesBool))]
        public void WhenArePendingChangesChanges()
        {
            Logging.WriteLogLine("ArePendingChanges changed to " + ArePendingChangesBool);
        }

        /// <summary>
        /// As async void, callers such as the Save button do not wait for it. Changed preferences
        /// are sent one at a time, each request awaited before the next starts.
        /// </summary>
        public async void Execute_Save()
        {
            // Builds a comma-separated list for the log: keys A and B give "A, B, ", which is
            // trimmed to "A, B"; with no keys the string stays empty and is not trimmed.
            string Names = string.Empty;
            foreach (string Key in DictChangedPreferences.Keys)
                Names += Key + ", ";

            if (Names.Length >= 2)
                Names = Names.Substring(0, Names.Length - 2);

            Logging.WriteLogLine("Saving preferences: " + DictChangedPreferences.Count + " changed: " + Names);

            if (!IsInDesignMode)
                foreach (KeyValuePair<string, Preference> ChangedPreference in DictChangedPreferences.ToList())
                {
                    Logging.WriteLogLine("Saving preference: " + ChangedPreference.Key);
                    await ((IdsClient)Azure.Client).RequestUpdatePreference(ChangedPreference.Value);
                }

            // After sending, the edited Items become the new snapshot, and Items is rebuilt from
            // it so the two again hold separate wrappers.
            OrigItems = new DisplayPreferencesCollection(this);
            foreach (DisplayPreferences Item in Items)
                OrigItems.Add(Item);

            Items = new DisplayPreferencesCollection(this);
            foreach (DisplayPreferences Item in OrigItems)
                Items.Add(Item);

            DictChangedPreferences.Clear();
            ArePendingChangesBool = false;

            Globals.Menu.ResetMenuPreferences();
        }

        /// <summary>
        /// Discards edits by rebuilding Items from new wrappers around the OrigItems snapshot; the
        /// page rebinds its list afterwards.
        /// </summary>
        public void Execute_Cancel()
        {
            Logging.WriteLogLine("Reverting to last-loaded preferences");

            Items = new DisplayPreferencesCollection(this);
            foreach (DisplayPreferences Item in OrigItems)
                Items.Add(Item);

            DictChangedPreferences.Clear();
            ArePendingChangesBool = false;
        }

        /// <summary>
        /// Logs every label and text box found in StackPanels among the list box's children, as
        /// returned by Utils.Widgets.GetChildren.
        /// </summary>
        private void CheckForTextBoxChanges()
        {
            if (View != null)
                if (View.PreferenceListBox is ListBox LB)
                    foreach (Visual VisChild in global::Utils.Widgets.GetChildren(LB, true))
                        if (VisChild is StackPanel SP)
                            foreach (object o in SP.Children)
                            {
                                if (o is Label L)
                                    Logging.WriteLogLine("DEBUG label: " + L.Content);
                                else if (o is TextBox TB)
                                    Logging.WriteLogLine("\tDEBUG tb.Text: " + TB.Text);
                            }
        }
    }
}
