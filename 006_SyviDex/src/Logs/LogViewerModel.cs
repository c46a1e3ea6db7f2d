/*
 * Searches a server log for a date range and key and shows the entries as DisplayEntry rows.
 * Execute_Search disables the search button, builds the lookup from the current options, and runs
 * the request and row building on a worker task. It then publishes the rows, the empty-result flag
 * and the re-enabled button in one UI-thread step. FormatData and RequestOverride let a host
 * reshape entry data and the lookup, and ShowAsLocalTime is pushed into every shown row.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Ids;
using Protocol.Data;
using XamlViewModel.Wpf;
using AzureRemoteService;
namespace SyviDex.Logs
{
    #region model

    public class LogViewerModel : ViewModelBase
    {
        #region dependent properties

        public ObservableCollection<DisplayEntry> Items
        {
            get { return Get(() => Items, new ObservableCollection<DisplayEntry>()); }
            set { Set(() => Items, value); }
        }

        [Setting]
        public bool ShowAsLocalTime
        {
            get => Get(() => ShowAsLocalTime, true);
            set => Set(() => ShowAsLocalTime, value);
        }

        #endregion

        #region normal properties

        public LOG Log
        {
            get => Get(() => Log, default(LOG));
            set => Set(() => Log, value);
        }

        public DateTime FromDate
        {
            // Each date defaults to DateTime.Now at the moment it is first read, not to a fixed
            // day.
            get => Get(() => FromDate, DateTime.Now);
            set => Set(() => FromDate, value);
        }

        public DateTime ToDate
        {
            get => Get(() => ToDate, DateTime.Now);
            set => Set(() => ToDate, value);
        }

        public string Key
        {
            get => Get(() => Key, "");
            set => Set(() => Key, value);
        }

        public bool SearchButtonEnabled
        {
            get => Get(() => SearchButtonEnabled, true);
            set => Set(() => SearchButtonEnabled, value);
        }

        public bool NothingFound
        {
            get => Get(() => NothingFound, false);
            set => Set(() => NothingFound, value);
        }

        #endregion

        #region runtime data

        /// <summary>
        /// Identity by default; a host can replace it to reformat each entry's Data before the
        /// entry is wrapped for display.
        /// </summary>
        public Func<string, string> FormatData = data => data;
        /// <summary>
        /// Applied to the lookup on the worker task just before the request; identity by default.
        /// </summary>
        public Func<LogLookup, LogLookup> RequestOverride = lookup => lookup;

        #endregion

        #region dependent property handlers

        [DependsUpon(nameof(ShowAsLocalTime))]
        public void WhenShowAsLocalTimeChanges()
        {
            bool ShowAsLocalTime = this.ShowAsLocalTime;
            // Only rows already in Items are updated; the local copy avoids reading the property
            // once per row.
            foreach (DisplayEntry Item in Items) Item.ShowAdLocalTime = ShowAsLocalTime;
        }

        #endregion

        #region command executors

        public void Execute_SortByUser()
        {
        }

        public void Execute_SortByTimeStamp()
        {
        }

        public void Execute_SortByOperation()
        {
        }

        public void Execute_SortByDescription()
        {
        }

        public void Execute_Search()
        {
            if (!IsInDesignMode)
            {
                Dispatcher.Invoke(() => { SearchButtonEnabled = false; });
                // The lookup is filled on the calling thread before Task.Run, so edits made to the
                // dates or key while the search runs do not affect this request.
                LogLookup Lookup = new LogLookup
                {
                    Log = Log, FromDate = FromDate, ToDate = ToDate, Key = Key
                };
                Task.Run(async () =>
                {
                    try
                    {
                        Protocol.Data.Log Lg = await ((IdsClient) Azure.Client).RequestGetLog(RequestOverride(Lookup));
                        ObservableCollection<DisplayEntry> LogItems = new ObservableCollection<DisplayEntry>();
                        foreach (LogEntry Entry in Lg)
                        {
                            // The entry's Data is overwritten in place with the formatted text
                            // before its row is built.
                            Entry.Data = FormatData(Entry.Data);
                            LOG L = Log;
                            LogItems.Add(new DisplayEntry(L, Entry));
                        }

                        // Results, the empty flag and the re-enabled button are set in one
                        // dispatcher call, so the view receives them together.
                        Dispatcher.Invoke(() =>
                        {
                            NothingFound = LogItems.Count == 0;
                            Items = LogItems;
                            SearchButtonEnabled = true;
                        });
                    }
                    catch (Exception Exception)
                    {
                        // On any failure the exception is written to the console, the button is
                        // enabled again and the previous Items are kept.
                        Console.WriteLine(Exception);
                        Dispatcher.Invoke(() => { SearchButtonEnabled = true; });
                    }
                });
            }
        }

        #endregion
    }

    #endregion
}
