/*
 * Shows the keys of a string-to-string dictionary as a sorted list of editable note names, with
 * add, rename and delete. Every change to ItemsSourceDictionary goes through
 * ItemsDictionaryPropertyChanged, which rebuilds NoteList from the sorted keys. The add and delete
 * handlers edit the dictionary in place, then set the property to null and back so that this
 * rebuild runs. Focus handlers share OriginalNoteName and AddHasFocus to decide whether leaving a
 * name box means a rename. OnNewNote, OnRenameNote, OnBeforeDeleteNote and OnDeleteNote report
 * changes to the host, and OnBeforeDeleteNote can veto a delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvveRen.Utils;
using Utils;
using Strings = Utils.Strings;
using System.Collections.ObjectModel;

namespace EvveRen.Notes
{
    /// <summary>
    /// Interaction logic for Notes.xaml
    /// </summary>
    public partial class Notes
    {
        #region Dependency Properties

        /// <summary>
        /// A false return vetoes the delete in Button_Click. With several subscribers, only the
        /// last handler's return value counts.
        /// </summary>
        public delegate bool OnBeforeDeleteNoteEvent(string noteName);
        public delegate void OnNoteEvent(string noteName);
        public delegate void OnRenameNoteEvent(string oldNoteName, string newNoteName);

        /// <summary>
        /// Fires once per Start because AutoReset is false. Elapsed is raised off the UI thread, so
        /// its handler must go through the Dispatcher.
        /// </summary>
        private readonly System.Timers.Timer FocusTimer = new System.Timers.Timer(100) {AutoReset = false};

        public event OnNoteEvent OnNewNote;
        public event OnNoteEvent OnDeleteNote;
        public event OnBeforeDeleteNoteEvent OnBeforeDeleteNote;
        public event OnRenameNoteEvent OnRenameNote;

        /// <summary>
        /// Setting the same reference again would not count as a change, so no callback would run.
        /// Going through null forces the callback, which rebuilds the list from the current keys.
        /// </summary>
        public void Refresh()
        {
            Dictionary<string, string> NoteDictionary = ItemsSourceDictionary;

            ItemsSourceDictionary = null;
            ItemsSourceDictionary = NoteDictionary;
        }

        public static readonly DependencyProperty ColumnHeaderProperty = DependencyProperty.Register("ColumnHeader", typeof(string), typeof(Notes), new FrameworkPropertyMetadata(""));

        /// <summary>
        /// The change callback keeps NoteList.ItemsSource in step with this dictionary's keys.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceDictionaryProperty = DependencyProperty.Register("ItemsSourceDictionary", typeof(Dictionary<string, string>), typeof(Notes), new FrameworkPropertyMetadata(new Dictionary<string, string>(), ItemsDictionaryPropertyChanged));

        public static readonly DependencyProperty NewNoteNameProperty = DependencyProperty.Register("NewNoteName", typeof(string), typeof(Notes), new FrameworkPropertyMetadata("New Note"));

        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Notes), new FrameworkPropertyMetadata(-1));

        public static readonly DependencyProperty SelectedNoteNameProperty = DependencyProperty.Register("SelectedNoteName", typeof(string), typeof(Notes), new FrameworkPropertyMetadata(""));

        #endregion Dependency Properties

        #region Properties

        [System.ComponentModel.Category("Options")]
        public string ColumnHeader
        {
            get => (string)GetValue(ColumnHeaderProperty);
            set => SetValue(ColumnHeaderProperty, value);
        }

        [System.ComponentModel.Category("Common")]
        public Dictionary<string, string> ItemsSourceDictionary
        {
            get => (Dictionary<string, string>)GetValue(ItemsSourceDictionaryProperty);
            set => SetValue(ItemsSourceDictionaryProperty, value);
        }

        [System.ComponentModel.Category("Options")]
        public string NewNoteName
        {
            get => (string)GetValue(NewNoteNameProperty);
            set => SetValue(NewNoteNameProperty, value);
        }

        [System.ComponentModel.Category("Common")]
        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        [System.ComponentModel.Category("Common")]
        public string SelectedNoteName
        {
            get => (string)GetValue(SelectedNoteNameProperty);
            set => SetValue(SelectedNoteNameProperty, value);
        }

        #endregion Properties

        public Notes()
        {
            InitializeComponent();
        }

        #region Events

        /// <summary>
        /// Trims the text, then adds _1, _2 and so on until no key matches. For example, if "Idea"
        /// and "Idea_1" exist, the result is "Idea_2". The suffix always goes on the trimmed base,
        /// never on an earlier candidate.
        /// </summary>
        private string NewText(string txt)
        {
            txt = txt.Trim();

            string UniqueName = txt;
            int Count = 1;

            Dictionary<string, string> NoteDictionary = ItemsSourceDictionary;
            while (NoteDictionary.ContainsKey(UniqueName))
                UniqueName = $"{txt}_{Count++}";

            return UniqueName;
        }

        /// <summary>
        /// Event handler when user click the 'Add' button.
        /// A new note will be added and the focus shift to the newly created note.
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e"></param>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            string TextStore = NewNoteName.Trim();

            if (Strings.IsNotNullOrWhiteSpace(TextStore))
            {
                // Set before focus moves to the list, so the NoteName_LostFocus that follows skips
                // the rename logic. It stays true until a key is pressed in a name box.
                AddHasFocus = true;
                e.Handled = true;

                NoteList.Focus();

                string NoteName = NewText(TextStore);

                Dictionary<string, string> NoteDictionary = ItemsSourceDictionary;
                // Add cannot throw on a duplicate because NewText has already made the name
                // unique.
                NoteDictionary.Add(NoteName, "");
                ItemsSourceDictionary = null;
                ItemsSourceDictionary = NoteDictionary;

                NoteTextBox.Clear();
                // Looks up the new name in the rebuilt, sorted items to find its position.
                NoteList.SelectedIndex = NoteList.Items.IndexOf(NoteName);

                // Declared as null first so the lambda can refer to itself and unsubscribe. Each
                // click's handler therefore runs only once.
                ElapsedEventHandler FocusHandler = null;
                FocusHandler = (object o, ElapsedEventArgs args) =>
                {
                    FocusTimer.Elapsed -= FocusHandler;

                    // Runs on the UI thread after the delay. Without a delay,
                    // NoteList_SelectionChanged may find no container for the new item and return
                    // without focusing it.
                    this.Dispatcher.Invoke(() =>
                    {
                        // Passes null event args; the handler checks for that before setting
                        // Handled.
                        NoteList_SelectionChanged(NoteList, null);

                        OnNewNote?.Invoke(NoteName);
                    });
                };
                FocusTimer.Elapsed += FocusHandler;

                FocusTimer.Start();
            }
        }

        /// <summary>
        /// Event handler when user click on a note
        /// </summary>
        /// <remarks>
        /// The whole name of the note is selected
        /// </remarks>
        /// <param name="sender">Event source</param>
        /// <param name="e"></param>
        private void DockPanel_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selects the whole name so that typing replaces it.
            if (sender is DockPanel dp)
            {
                TextBox nameTextbox = TreeHelper.FindChild<TextBox>(dp);
                nameTextbox.SelectionStart = 0;
                nameTextbox.SelectionLength = nameTextbox.Text.Length;
            }
        }

        /// <summary>
        /// Event handler when the selected note changes.
        /// The focus shift to the name of the selected note.
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e"></param>
        private void NoteList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.IsNotNull()) e.Handled = true;

            // Returns early when nothing is selected (index -1) or when no ListBoxItem container
            // exists yet for the selection.
            if (!(NoteList.ItemContainerGenerator.ContainerFromIndex(NoteList.SelectedIndex) is ListBoxItem ListItem))
                return;

            TreeHelper.FindChild<TextBox>(ListItem)?.Focus();
        }

        private bool AddHasFocus;

        /// <summary>
        /// Event handler when note name loss focus.
        /// </summary>
        /// <remarks>
        /// Has special handling when the Add button is clicked
        /// </remarks>
        /// <param name="sender">Event source</param>
        /// <param name="e"></param>
        private void NoteName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Skipped while AddHasFocus is set, so losing focus because of the Add button does not
            // look like an edit.
            if (!AddHasFocus)
            {
                if (!(sender is TextBox nameTextbox))
                    return;

                string newNoteName = nameTextbox.Text;

                // A non-blank name captured on GotFocus that differs from the current text is
                // reported as a rename. The dictionary is not changed here; only OnRenameNote
                // carries the change.
                if (Strings.IsNotNullOrWhiteSpace(OriginalNoteName))
                {
                    if (OriginalNoteName != newNoteName)
                        OnRenameNote?.Invoke(OriginalNoteName, newNoteName);
                }
                else
                    nameTextbox.Text = NewText(newNoteName);

                // Cleared so that a later focus loss without a new GotFocus does not repeat the
                // rename.
                OriginalNoteName = "";
            }
        }

        /// <summary>
        /// Any key in a name box counts as editing, so the next focus loss is handled as a possible
        /// rename.
        /// </summary>
        private void NoteName_KeyDown(object sender, KeyEventArgs e)
        {
            AddHasFocus = false;
        }

        /// <summary>
        /// Event handler when the delete button is clicked
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button b))
                return;

            // Climbs from the delete button to the DockPanel of its row. The row's TextBox text is
            // used as the dictionary key.
            DockPanel p = TreeHelper.FindParent<DockPanel>(b);
            if (p.IsNotNull())
            {
                TextBox t = TreeHelper.FindChild<TextBox>(p);

                if (t.IsNotNull())
                {
                    string noteName = t.Text;

                    // With no subscriber the delete goes ahead, because a null result becomes
                    // true.
                    if (OnBeforeDeleteNote?.Invoke(noteName) ?? true)
                    {
                        Dictionary<string, string> dictionary = ItemsSourceDictionary;

                        // Dictionary.Remove returns false and changes nothing when the text is not
                        // a key.
                        dictionary.Remove(noteName);

                        ItemsSourceDictionary = null;
                        ItemsSourceDictionary = dictionary;

                        OnDeleteNote?.Invoke(noteName);
                    }
                }
            }
        }

        /// <summary>
        /// Written by NoteName_GotFocus, then read and reset by NoteName_LostFocus.
        /// </summary>
        private string OriginalNoteName;

        private void NoteName_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
                OriginalNoteName = tb.Text;
        }

        #endregion Events

        /// <summary>
        /// Rebuilds the item list from scratch on every change, with keys in default string order,
        /// so "b","a" gives "a","b". A null new value gives an empty list. NoteTextBox is cleared
        /// on each rebuild.
        /// </summary>
        private static void ItemsDictionaryPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Notes n)
            {
                ObservableCollection<string> ItemsSource = new ObservableCollection<string>();

                if (e.NewValue is Dictionary<string, string> newDictionary)
                    foreach (string Key in from D in newDictionary orderby D.Key select D.Key)
                        ItemsSource.Add(Key);

                n.NoteList.ItemsSource = ItemsSource;

                n.NoteTextBox.Clear();
            }
        }
    }
}
