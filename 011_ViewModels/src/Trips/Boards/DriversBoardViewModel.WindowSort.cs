/*
 * Keeps the drivers board's trip sort as one string, the column name and direction joined by
 * SEPARATOR in SortColumnDescription. It sets a localized label from that choice and then calls
 * SortTrips. SetWindowSort applies a given column and direction. SetWindowSort_V1 toggles the
 * direction for the chosen column. GetWindowSort splits the stored string back into column and
 * direction, and saves a default when none is stored.
 */
using System;

using static System.Net.Mime.MediaTypeNames;

using ViewModels.BaseViewModels;
using Utils;

namespace ViewModels.Trips.Boards
{
    public partial class DriversBoardViewModel: AMessagingViewModel
    {
        public void SetWindowSort(string columnName = "Shipment Id", string direction = "up")
        {
            SortColumn = columnName;
            SortDirection = direction; 

            // GetWindowSort and SetWindowSort_V1 only accept this string when Split yields exactly
            // two parts, so a column name containing SEPARATOR will not read back.
            SortColumnDescription = columnName + SEPARATOR.ToString() + direction;

            string d = FindStringResource("DialoguesDriversCurrentSortAscending");
            // Any direction other than SORT_DIRECTION_UP gets the descending label.
            if (SortDirection != SORT_DIRECTION_UP) d = FindStringResource("DialoguesDriversCurrentSortDescending");
            SortDescriptionLabelText = columnName + " (" + d + ")";

            SortTrips();
        }

        public void SetWindowSort_V1(string columnName = "Shipment Id")
        {
            string d = this.SORT_DIRECTION_UP;
            string l = FindStringResource("DialoguesDriversCurrentSortAscending");
            // Repeating the stored column while it is up gives down; a new column, a stored down,
            // or no stored pair gives up. The label only changes when the stored pair splits into
            // two parts.
            if (Strings.IsNotNullOrWhiteSpace(this.SortColumnDescription))
            {
                string[] sortWindow = SortColumnDescription.Split(SEPARATOR);
                if (sortWindow.Length == 2)
                {
                    if (sortWindow[this.SORT_COLUMN] == columnName)
                    {
                        if (sortWindow[SORT_DIRECTION] == SORT_DIRECTION_UP)
                        {
                            d = SORT_DIRECTION_DOWN;
                            l = FindStringResource("DialoguesDriversCurrentSortDescending");
                        }
                    }
                    this.SortDescriptionLabelText = columnName + " (" + l + ")";
                }
            }
            SortColumnDescription = columnName + SEPARATOR.ToString() + d;
            SortTrips();
        }

        public string GetSortDescription()
        {
            string d = string.Empty;
            return d;
        }

        public string[] GetWindowSort()
        {
            string[] sortWindow = new string[2];
            if (Strings.IsNotNullOrWhiteSpace(SortColumnDescription))
            {
                string[] sort = SortColumnDescription.Split(SEPARATOR);
                // Otherwise the two-slot array of nulls is returned.
                if (sort.Length == 2) sortWindow = sort;
            }
            else
            {
                // With nothing stored, Shipment Id ascending is both returned and written back to
                // SortColumnDescription.
                sortWindow[SORT_COLUMN] = "Shipment Id";
          
                sortWindow[SORT_DIRECTION] = SORT_DIRECTION_UP;

                SortColumnDescription = sortWindow[SORT_COLUMN] + SEPARATOR.ToString() + sortWindow[SORT_DIRECTION];

            }

            return sortWindow;
        }

    }
}
