/*
 * Compares server time with local UTC time in a background loop and lists, newest first, each
 * reading whose difference exceeds a threshold. Execute_StartStop toggles the shared Running flag
 * and a run counter, which together end the loop. Results reach the UI through bound properties,
 * and ErrorList is changed on the Dispatcher. AsMSM formats tick differences for DiffItem rows.
 * Changing AuthToken makes WhenAuthTokenChanges decrypt the token into readable text.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Ids;
using XamlViewModel.Wpf;
using System.Windows;
using AzureRemoteService;

namespace ViewModels._Diagnostics.ServerTime
{
    public static class Extensions
    {
        /// <summary>
        /// Formats a tick count as minutes, seconds and four-digit milliseconds; any hours are not
        /// shown. For -15,250,000 ticks (1.525 s) the result is "-00:01.0525".
        /// </summary>
        public static string AsMSM(this long value)
        {
            var Sign = value < 0 ? "-" : "";
            TimeSpan T = new(Math.Abs(value));
            return $"{Sign}{T.Minutes:D2}:{T.Seconds:D2}.{T.Milliseconds:D4}";
        }
    }
    public class DiffItem
    {
        public string ServerUtcTime { get; set; }
        public string LocalUtcTime { get; set; }
        /// <summary>
        /// Local minus server ticks, so the value is positive when the local clock is ahead.
        /// </summary>
        public Int64 Diff { get; set; }
        public string DiffAsText => Diff.AsMSM();
    }

    /// <summary>
    /// Defines the ViewModel comparing the server time with the local time.
    /// </summary>
    public class TimeViewModel : ViewModelBase
    {
        /// <summary>
        /// Constants representing the button caption values May be updated or left as is.
        /// </summary>
        private const string START = "Start";
        private const string STOP = "Stop";

        /// <summary>
        /// A flag controlling whether a task is running or no. Used to terminate the task in responsive way.
        /// </summary>
        private volatile bool Running = false;
        /// <summary>
        /// Incremented on each start. A loop keeps running only while its captured run number still
        /// matches, so a quick Stop then Start ends the older loop even if it never saw Running as
        /// false.
        /// </summary>
        private volatile int RunId = 0;

        public ObservableCollection<DiffItem> ErrorList
        {
            get => Get(() => ErrorList, new ObservableCollection<DiffItem>());
            set => Set(() => ErrorList, value);
        }
        
        public string DisplayDateTime
        {
            get => Get(() => DisplayDateTime, "");
            set => Set(() => DisplayDateTime, value);
        }

        /// <summary>
        /// DP representing the button caption - usually Start or Stop.
        /// </summary>
        public string ButtonCaption
        {
            get => Get(() => ButtonCaption, START);
            set => Set(() => ButtonCaption, value);
        }

        /// <summary>
        /// DP holding the allowed difference in seconds between server and local time.
        /// </summary>
        public decimal Threshold
        {
            get => Get(() => Threshold, 2.0M);
            set => Set(() => Threshold, value);
        }

        /// <summary>
        /// Handler for the "Start/Stop" test operation. 
        /// </summary>
        public void Execute_StartStop()
        {
            Running = !Running;
            if (Running)
            {
                ErrorList = new ObservableCollection<DiffItem>();
                ButtonCaption = STOP;
                // The threshold is truncated to whole seconds before conversion, so 2.7 becomes 2
                // s, which is 20,000,000 ticks.
                Int64 Thresh = new TimeSpan(0, 0, (int)Threshold).Ticks;
                int MyRun = ++RunId;
                _ = Task.Run(async () =>
                {
                    while (Running && MyRun == RunId)
                    {
                        try
                        {
                            // The server time arrives as ticks. DateTime.UtcNow is read only after
                            // the reply, so the reply latency is included in Diff.
                            var STicks = await ((IdsClient)Azure.Client).RequestPingTime();
                            DateTime LTime = DateTime.UtcNow;
                            var LTicks = LTime.Ticks;
                            var Diff = LTicks - STicks;
                            long ADiff = Math.Abs(Diff);

                            var ServerTime = new DateTime(STicks); 
                            var STime = ServerTime.ToString("yyyy/MM/dd hh:mm:ss.fff");
                            DisplayDateTime = STime;
                            if (ADiff > Thresh)
                            { // check diff
                                // A collection bound to the view must be changed on the UI thread,
                                // hence the Dispatcher. Inserting at index 0 keeps the newest
                                // reading on top.
                                Dispatcher.Invoke(() =>
                                { // add to error list - JDA-287
                                    try
                                    {
                                        ErrorList.Insert(0, new DiffItem
                                        { 
                                            ServerUtcTime = STime, LocalUtcTime = LTime.ToString("G"), Diff = Diff 
                                        });

                                    }
                                    catch (Exception Exception)
                                    {
                                        Console.WriteLine(Exception);
                                    }
                                });
                            }
                        }
                        catch (Exception Exception)
                        {
                            Console.WriteLine(Exception);
                        }
                    }
                    // Only the current run resets the caption, so a superseded loop leaves the
                    // newer run's Stop caption alone.
                    if (MyRun == RunId)
                        ButtonCaption = START;
                });
            }
        }


        /// <summary>
        /// Because the method is async void, exceptions from the request are caught here and
        /// written to the console instead of reaching a caller.
        /// </summary>
        public async void Execute_eBol()
        {
            try
            {
                await ((IdsClient)Azure.Client). RequestLANVARIA_ResendeBOL("AUDR0006-1", "jane.doe@mail.example");
            }
            catch (Exception Exception)
            {
                Console.WriteLine(Exception);
            }
        }

        public string AuthToken
        {
            get => Get(() => AuthToken, "");
            set => Set(() => AuthToken, value);
        }
        public string AuthTokenAsText
        {
            get => Get(() => AuthTokenAsText, "");
            set => Set(() => AuthTokenAsText, value);
        }

        [DependsUpon250(nameof(AuthToken))]
        public void WhenAuthTokenChanges()
        {
            // The decrypted token is expected as ticks, then '^', then content. Int64.Parse throws
            // if the part before '^' is not numeric. Without a '^', the whole decrypted text is
            // shown.
            var Decrypted = Utils.Encryption.DecryptDetailed(AuthToken).Item1;
            var Index = Decrypted.IndexOf('^');
            if(Index>=0)
            {
                var TimeText = Decrypted.Substring(0, Index);
                var ExpiryTime = Int64.Parse(TimeText);
                var DateTimeText = new DateTime(ExpiryTime).ToString("yyyy/MM/dd hh:mm:sss.fff");
                string Decoded;
                try
                {
                    Decoded = Decrypted.Substring(Index + 1);
                } 
                catch 
                { 
                    Decoded = ""; 
                }

                // Shows the raw tick text and the expiry as a date. It then shows the part after
                // '^' decrypted once more, and that same part unchanged.
                AuthTokenAsText = TimeText + "     Expires: " + DateTimeText + "\r\n" + Utils.Encryption.Decrypt(Decrypted.Substring(Index + 1)) + "\r\nContent: " + Decoded;
            }
            else
                AuthTokenAsText = Decrypted;
        }
    }    
}
