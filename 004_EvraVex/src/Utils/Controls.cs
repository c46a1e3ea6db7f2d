/*
 * Helpers for editable combo boxes: reach the template's editable TextBox, tint its Border for
 * read-only state, and filter the drop-down as the user types. ComboxSearch hides items whose
 * search strings contain none of the typed words, reports whether anything matched, and then
 * restores the caret.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvraVex.Utils
{
    public static class Controls
    {
        /// <summary>
        /// Works only once the combo's template has been applied, since the part is looked up in it
        /// by name.
        /// </summary>
        public static TextBox TextBox(this ComboBox combo) => (TextBox)combo.Template.FindName("PART_EditableTextBox", combo);

        public static SolidColorBrush ComboBoxReadonlyColor(bool readOnly) => readOnly ? Colours.GetReadonlyBrush() : System.Windows.SystemColors.WindowBrush;

        public static ComboBox SetReadOnlyColour(this ComboBox combo, bool isReadOnly)
        {
            // Only a Border directly parenting the text box is tinted; otherwise nothing changes,
            // and the combo is still returned for chaining.
            if (combo.TextBox()?.Parent is Border aBorder)
                aBorder.Background = ComboBoxReadonlyColor(isReadOnly);
            return combo;
        }

        public static void ComboxSearch(
            ComboBox lookupCombo,
            ref TextBox textBox,
            Func<int, (string Text, string[] SearchText)> getItemSearchText,
            Action<(bool AnyMatches, bool Exactmatch)> onSearchResult)
        {
            // The ref parameter stores the looked-up text box in the caller's variable, so later
            // calls skip the template search.
            if (textBox == null)
                textBox = lookupCombo.TextBox();

            int currentPosition = textBox.CaretIndex;
            var searchText = lookupCombo.Text.Trim();
            lookupCombo.IsDropDownOpen = true;
            var _itemCollection = lookupCombo.Items;
            int count = _itemCollection.Count;

            bool anyItemMatched = false;
            bool exactMatch = false;
            for (int i = 0; i < count; ++i)
            {
                var container = (ComboBoxItem)lookupCombo.ItemContainerGenerator.ContainerFromIndex(i);
                // Items whose container has not been generated are skipped and keep their current
                // visibility.
                if (container != null)
                {
                    var (Text, searches) = getItemSearchText(i);
                    exactMatch |= Text.Trim() == searchText;
                    // Only the query is upper-cased, and Contains is case-sensitive, so an item's
                    // search strings are matched as given; typing "ab x" matches an item whose
                    // strings include "CAB". The exact-match test instead compares trimmed display
                    // text with the query as typed.
                    var anyMatch = searchText.ToUpper().SubSet(searches);
                    anyItemMatched |= anyMatch;
                    container.Visibility = anyMatch ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
            }

            // An empty query makes SubSet show every item, yet both flags are reported false.
            var notEmpty = searchText.Length > 0;
            onSearchResult((anyItemMatched && notEmpty, exactMatch && notEmpty));

            textBox.SelectionLength = 0;
            textBox.CaretIndex = currentPosition;
        }
    }
}
