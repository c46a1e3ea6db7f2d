/*
 * Code-behind for the preferences page: turns edits in each row's text box into typed values on
 * the matching DisplayPreferences of the SettingsViewModel found as DataContext, and records them
 * as pending changes. A row is matched by the content of the first Label in the text box's parent
 * StackPanel, which must equal the preference's Description. Save and Cancel hand off to the view
 * model after a confirmation or a rebinding step. Other handlers open the help page or swap
 * between the main menu and the toolbar.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ids;
using Protocol.Data;
using Utils.Windows;

namespace ViewModels.Settings
{
    public partial class Settings : Page
    {
        public Settings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles edits in free-text rows: finds the row's description, then hands the raw text to
        /// UpdatePreference, which decides from the preference's data type how to parse it.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox TB)
            {
                Logging.WriteLogLine("DEBUG " + TB.Text);

                string Text = TB.Text;

                string Description = string.Empty;
                // Uses the content of the first Label among the text box's siblings; if the parent
                // is not a StackPanel or holds no Label, Description stays empty.
                if (TB.Parent is StackPanel SP)
                {
                    foreach (object o in SP.Children)
                    {
                        if (o is Label label)
                        {
                            Description = (string)label.Content;
                            break;
                        }
                    }
                }

                UpdatePreference(Description, Text);
                
                // Marks the routed event handled so it does not bubble further up from this text
                // box.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles edits in integer rows: removes every character that is not an ASCII digit, so
        /// "1a2-3" becomes "123", then finds the row description and calls UpdatePreference as
        /// TextBox_TextChanged does.
        /// </summary>
        private void TextBoxInt_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox TB)
            {
                Logging.WriteLogLine("DEBUG " + TB.Text);

                string Text = TB.Text;

                StringBuilder FilteredText = new StringBuilder();

                foreach (char c in Text)
                    if (c >= '0' && c <= '9')
                        FilteredText.Append(c);

                // When the text held non-digits, this assignment changes it and raises TextChanged
                // again; that second pass finds only digits.
                TB.Text = FilteredText.ToString(); 

                string Description = string.Empty;
                if (TB.Parent is StackPanel SP)
                {
                    foreach (object o in SP.Children)
                    {
                        if (o is Label label)
                        {
                            Description = (string)label.Content;
                            break;
                        }
                    }
                }

                UpdatePreference(Description, Text);

                e.Handled = true;
            }
        }

        /// <summary>
        /// Finds the first item in SVM.Items whose Description equals description and parses text
        /// according to that item's data type: date-time, decimal, int or string. Bool, label and
        /// edit rows are left unchanged. A parse failure is logged and leaves DP null, so nothing
        /// is recorded. Setting a value through DisplayPreferences also queues that item as the
        /// view model's SelectedPreferences.
        /// </summary>
        private void UpdatePreference(string description, string text)
        {
            if (DataContext is SettingsViewModel SVM)
            {
                // Gives the view model a reference to this page for later use.
                SVM.SetView(this);

                DisplayPreferences? DP = null;

                foreach (DisplayPreferences preference in SVM.Items)
                    if (preference.Description == description)
                    {
                        if (preference.ShowDateTime)
                        {
                            try
                            {
                                // DateTime.Parse follows the current culture, and the DateTime it
                                // returns is converted to a DateTimeOffset on assignment.
                                preference.DateTimeValue = DateTime.Parse(text.Trim());
                                DP = preference;
                            }
                            catch
                            {
                                Logging.WriteLogLine("Invalid string: " + text.Trim());
                            }
                        }
                        else if (preference.ShowDecimal)
                        {
                            try
                            {
                                // decimal.Parse and int.Parse also follow the current culture;
                                // text such as "12abc" throws and ends up in the catch block.
                                preference.DecimalValue = decimal.Parse(text.Trim());
                                DP = preference;
                            }
                            catch
                            {
                                Logging.WriteLogLine("Invalid string: " + text.Trim());
                            }
                        }
                        else if (preference.ShowInt)
                        {
                            try
                            {
                                preference.IntValue = int.Parse(text.Trim());
                                DP = preference;
                            }
                            catch
                            {
                                Logging.WriteLogLine("Invalid string: " + text.Trim());
                            }
                        }
                        else if (preference.ShowString)
                        {
                            preference.StringValue = text.Trim();
                            DP = preference;
                        }
                        // Stops at the first matching description, so if two items share a
                        // description only the first one is ever updated.
                        break;
                    }

                // DictChangedPreferences is keyed by description, and an existing entry is
                // replaced, so repeated edits to one row leave a single entry for Execute_Save.
                if (DP != null)
                {
                    if (SVM.DictChangedPreferences.ContainsKey(DP.Description))
                        SVM.DictChangedPreferences[description] = DP;
                    else
                        SVM.DictChangedPreferences.Add(description, DP);

                    // Raises the pending flag, which ArePendingChangesString turns into "Visible".
                    SVM.ArePendingChangesBool = true;
                }
            }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is SettingsViewModel SVM)
            {
                Logging.WriteLogLine("Opening " + SVM.HelpUri);

                // Parsing the address through Uri means the started process receives its
                // AbsoluteUri form.
                Uri uri = new Uri(SVM.HelpUri);

                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri));
            }
        }

        /// <summary>
        /// Detaches the list from the current collection, lets Execute_Cancel replace Items with
        /// fresh wrappers around OrigItems, and then points the list at that new collection.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is SettingsViewModel SVM)
            {
                PreferenceListBox.ItemsSource = null;
                SVM.Execute_Cancel();
                PreferenceListBox.ItemsSource = SVM.Items;
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation using text looked up in application resources; a missing
            // resource gives a null string. Only Yes saves.
            MessageBoxResult MBR = MessageBox.Show((string)Application.Current.TryFindResource("SettingsDialogSave"), (string)Application.Current.TryFindResource("SettingsDialogSaveTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (MBR == MessageBoxResult.Yes)
            {
                if (DataContext is SettingsViewModel SVM)
                    SVM.Execute_Save();
            }
        }

        /// <summary>
        /// Double-clicking the toolbar hides it and shows the main menu in its place;
        /// MenuItem_Click_1 does the same, and MenuItem_Click reverses it.
        /// </summary>
        private void Toolbar_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            menuMain.Visibility = Visibility.Visible;
            toolbar.Visibility = Visibility.Hidden;
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            menuMain.Visibility = Visibility.Visible;
            toolbar.Visibility = Visibility.Hidden;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            menuMain.Visibility = Visibility.Hidden;
            toolbar.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Flags pending changes on any key press, before the text changes and even for keys that
        /// edit nothing, such as the arrow keys.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (DataContext is SettingsViewModel SVM)
            {
                SVM.ArePendingChangesBool = true;
            }
        }

        /// <summary>
        /// Sets the same flag when text input arrives, ahead of the TextChanged handlers.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (DataContext is SettingsViewModel SVM)
            {
                SVM.ArePendingChangesBool = true;
            }
        }
    }
}
