/*
 * Provides a string extension that cuts a zone name down to its leading run of ASCII letters,
 * digits and spaces.
 */
using System;
using System.Linq;
using System.Text;
using Utils;

namespace ViewModels.Trips.TripEntry
{
    public static class Extensions
    {
        public static string FixZone(this string zone)
        {
            if (zone != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (char c in zone)
                {
                    // Copying stops at the first other character, then spaces are trimmed: " 12 /
                    // x" becomes "12".
                    if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == ' ')
                        sb.Append(c);
                    else
                        break;
                }

                // A null zone yields an empty string.
                return sb.ToString().Trim();
            }
            else return "";
        }
    }
}
