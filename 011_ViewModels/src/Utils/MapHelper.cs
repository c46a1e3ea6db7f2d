/*
 * Drives a Bing Maps page inside a WPF WebView2 control by turning C# values into JavaScript call
 * text and running it with ExecuteScriptAsync. Each method formats coordinates with the invariant
 * culture, escapes text for single-quoted script literals through EscapeScriptString, and names
 * one of the script functions defined in the Html string. Nearly every call is wrapped so that a
 * script failure is written to Logging rather than thrown. All map state lives in the page:
 * dictionaries there, keyed by driver name or trip id, make a repeated add for an existing key do
 * nothing until the matching remove runs. CoreWebView2 must be initialised, and the page's map
 * created, before any of these methods is called.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Protocol.Data;
using Protocol;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using Utils.Windows;

namespace Utils
{
    /// <summary>
    /// Holds no state of its own, so every method depends only on its arguments and on what the
    /// page has already stored. Two calls made back to back are sent in order, but because the
    /// methods are async void the caller cannot wait for the page to finish either call.
    /// </summary>
    public static class MapHelper
    {
        /// <summary>
        /// Adds one driver pin by calling the page's MapDriver with the colour 'red', and
        /// optionally an infobox at the same point. For latitude -34.9, longitude 139.3 and driver
        /// "Van 1", the script is MapDriver(-34.9,139.3,'Van 1','red');. The page ignores the call
        /// if dictDrivers already holds that driver name, so moving a driver means calling
        /// RemoveDriver first.
        /// </summary>
        public static async void MapDriver(string driver, GpsPoint point, WebView2 webView, string content, bool showInfoBox)
        {
            // Invariant formatting keeps the decimal point a dot. Under a culture that uses a
            // decimal comma, -34,9 would split into two script arguments and shift every later
            // parameter.
            string script = "MapDriver(" + point.Latitude.ToString(CultureInfo.InvariantCulture) + "," + point.Longitude.ToString(CultureInfo.InvariantCulture) + ",'" +
                EscapeScriptString(driver) + "','red');";
            // Awaiting here makes the pin script finish before the infobox script is sent, so the
            // page handles the two in order.
            await webView.CoreWebView2.ExecuteScriptAsync(script);

            // When showInfoBox is false, no infobox is created. Any infobox the page already
            // stores for this driver name is left as it is.
            if (showInfoBox)
            {
                // The page keys driver infoboxes by the same driver string, so only one infobox
                // per driver is kept until RemoveDriver clears it.
                MapDriverInfobox(driver, content, point, webView);
            }
        }

        /// <summary>
        /// Draws a driver's track and a pin by sending the points in batches of ten, each batch as
        /// its own MapDriverWithLine call that starts with the driver name. Each entry of locs must
        /// be a "latitude,longitude" string, such as "-34.91226228,139.30101733". The page splits
        /// each entry on the comma itself. The last entry also places the optional infobox.
        /// </summary>
        public static async void MapDriverWithLine_V1(string driver, List<string> locs, WebView2 webView, string content, bool showInfoBox)
        {
            // The prefix is kept apart so that the script can be reset to it after each batch is
            // sent.
            string scriptBase = "MapDriverWithLine('" + EscapeScriptString(driver) + "',";
            // Grows one argument at a time until a batch of ten is complete or the list ends.
            string script = scriptBase;
            // Counts the points added since the last batch was sent. It is reset to zero after
            // each send, so a batch never holds more than ten points.
            int count = 0;
            // Visits the points in list order, so the page receives them in the order the track
            // was recorded.
            foreach (String loc in locs)
            {
                // Incremented before the test, so the tenth point added is the one that triggers a
                // send.
                ++count;
                // Each whole "lat,lon" pair becomes one quoted argument. The comma inside the
                // quotes stays part of the string, and the page splits it back apart.
                script = script + "'" + EscapeScriptString(loc) + "',";
                // With 23 points, batches go out after the 10th and 20th points, and the final
                // call after the loop carries the remaining 3.
                if (count % 10 == 0)
                {
                    // Resetting the counter keeps the test equal to "ten points since the last
                    // send".
                    count = 0;
                    // The trailing comma left before ");" forms a trailing comma in the argument
                    // list, which JavaScript accepts in a function call.
                    script += ");";

                    // Logs the full batch text before it runs, so the exact arguments can be seen
                    // in the log even if the page then fails.
                    Logging.WriteLogLine("DEBUG script: " + script);

                    // A failure in one batch is logged and the loop goes on with the next batch
                    // instead of stopping.
                    try
                    {
                        // Each batch is awaited before the next is built, so batches reach the
                        // page in order.
                        await webView.CoreWebView2.ExecuteScriptAsync(script);
                    }
                    catch (Exception e)
                    {
                        // Only logs the error. The method still goes on to the following batches
                        // and the infobox.
                        Logging.WriteLogLine("Exception mapping driver with line: " + e.ToString());
                    }

                    // Starts the next batch with the driver name again, because the page reads the
                    // first argument of every call as the driver.
                    script = scriptBase;
                }
            }
            // Closes the last batch. When the point count is an exact multiple of ten, this batch
            // holds the driver name and no points.
            script += ");";
            // This send for the remaining points is guarded like the batches, so a failure is
            // logged and the infobox step still runs.
            try
            {
                // Sends whatever points are left after the last full batch of ten.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // Logged with the same message as a failed batch, so the log does not show which
                // send failed.
                Logging.WriteLogLine("Exception mapping driver with line: " + e.ToString());
            }

            // Use the last loc as the point for the infobox
            string[] pieces = locs[locs.Count - 1].Split(',');
            // Reads the infobox position from the last entry of locs, split on the comma and
            // parsed with the invariant culture. "-34.9123336,139.30085949" gives latitude
            // -34.9123336 and longitude 139.30085949. An empty list makes locs[locs.Count - 1]
            // throw ArgumentOutOfRangeException, and an entry with no comma makes pieces[1] throw
            // IndexOutOfRangeException.
            GpsPoint point = new GpsPoint { Latitude = Double.Parse(pieces[0], CultureInfo.InvariantCulture), Longitude = Double.Parse(pieces[1], CultureInfo.InvariantCulture) };

            // The infobox is placed only when the caller asks for it. Line and pin drawing happen
            // either way.
            if (showInfoBox)
            {
                // Anchors the infobox at the newest point, which is where the page also puts the
                // driver pin.
                MapDriverInfobox(driver, content, point, webView);
            }
        }

        /// <summary>
        /// Sends every point in one MapDriverWithLine call instead of batches. It builds the same
        /// call text as MapDriverWithLine below, so the two differ only in name.
        /// </summary>
        public static async void MapDriverWithLine_V2(string driver, List<string> locs, WebView2 webView, string content, bool showInfoBox)
        {
            // The driver name is the first argument, and the page reads every later argument as
            // one point.
            string script = "MapDriverWithLine('" + EscapeScriptString(driver) + "',";
            // The whole list goes into one script string, so its length grows with the number of
            // points.
            foreach (String loc in locs)
            {
                // Every point is escaped and quoted the same way the batched version does it.
                script = script + "'" + EscapeScriptString(loc) + "',";            
            }
            // The call ends in ",);", a trailing comma in the argument list, which JavaScript
            // accepts.
            script += ");";
            // A script failure is logged and the method goes on to the infobox step.
            try
            {
                // One round trip to the page, however many points are sent.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // The error is only logged. The infobox may still be added below even if the line
                // was not drawn.
                Logging.WriteLogLine("Exception mapping driver with line: " + e.ToString());
            }

            // Use the last loc as the point for the infobox
            string[] pieces = locs[locs.Count - 1].Split(',');
            // The same "lat,lon" parsing as the batched version. An empty list or an entry with no
            // comma throws here, after the script has already been sent.
            GpsPoint point = new GpsPoint { Latitude = Double.Parse(pieces[0], CultureInfo.InvariantCulture), Longitude = Double.Parse(pieces[1], CultureInfo.InvariantCulture) };

            // The line and pin are drawn whether or not the infobox is requested.
            if (showInfoBox)
            {
                // The infobox goes at the last point in the list.
                MapDriverInfobox(driver, content, point, webView);
            }
        }

        /// <summary>
        /// Draws a driver's recorded track as one red polyline in a single call. The page stores
        /// the line in dictLines under the driver name and puts the driver pin, in 'orange', at the
        /// last point. The page skips everything if dictDrivers already has this driver, so
        /// redrawing a moving driver needs RemoveDriver first.
        /// </summary>
        public static async void MapDriverWithLine(string driver, List<string> locs, WebView2 webView, string content, bool showInfoBox)
        {
            // The opening text of the call, with the driver name escaped and quoted as the first
            // argument.
            string script = "MapDriverWithLine('" + EscapeScriptString(driver) + "',";
            // Each location string is expected to be "latitude,longitude" with a dot as the
            // decimal mark, because the page splits it on ','.
            foreach (String loc in locs)
            {
                // Escaping keeps a stray quote or backslash in a location string from ending the
                // script literal early.
                script = script + "'" + EscapeScriptString(loc) + "',";
            }
            // For two points the result reads MapDriverWithLine('Van
            // 1','-34.91,139.30','-34.92,139.31',); with the trailing comma accepted by
            // JavaScript.
            script += ");";

            // Keeps a failing script from ending the method. The infobox is still tried
            // afterwards.
            try
            {
                // Awaited so the line and pin exist in the page before the infobox script is sent.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // Written to the log with the full exception text.
                Logging.WriteLogLine("Exception mapping driver with line: " + e.ToString());
            }

            // Use the last loc as the point for the infobox
            string[] pieces = locs[locs.Count - 1].Split(',');
            // Parses the newest point for the infobox. The list must hold at least one "lat,lon"
            // entry, or indexing it throws before the infobox step.
            GpsPoint point = new GpsPoint { Latitude = Double.Parse(pieces[0], CultureInfo.InvariantCulture), Longitude = Double.Parse(pieces[1], CultureInfo.InvariantCulture)};
            
            // When showInfoBox is false, only the line and pin are drawn.
            if (showInfoBox)
            {
                // The infobox title is the driver name, which is also the key RemoveDriver later
                // uses to remove it.
                MapDriverInfobox(driver, content, point, webView);
            }
        }

        /// <summary>
        /// Opens an infobox at a point by calling the page's MapDriverInfobox, which keeps one
        /// infobox per title in dictDriversInfoboxes and ignores later calls for the same driver.
        /// The page HTML-encodes the title (the driver) but inserts content into the template as
        /// given, so content may carry HTML markup and is shown as markup. The box is drawn 12
        /// pixels to the right of the point.
        /// </summary>
        public static async void MapDriverInfobox(string driver, string content, GpsPoint point, WebView2 webView)
        {
            // Both strings go through EscapeScriptString, so a newline in content arrives in the
            // page as a line break inside the string, not as a break in the script text.
            string script = "MapDriverInfobox(" + point.Latitude.ToString(CultureInfo.InvariantCulture) + "," + point.Longitude.ToString(CultureInfo.InvariantCulture) + ",'" +
                EscapeScriptString(driver) + "','" + EscapeScriptString(content) + "');";
            // Infobox failures are logged like the other calls in this class.
            try
            {
                // Sent as its own script, so it can be called on its own for a driver that already
                // has a pin.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // The log text names the infobox step, so it can be told apart from pin failures.
                Logging.WriteLogLine("Exception mapping driver infobox: " + e.ToString());
            }
        }

        /// <summary>
        /// Removes one driver from the page. The page's RemoveDriver deletes the dictDrivers entry,
        /// removes the first pushpin whose title equals the driver string, then calls RemoveLine
        /// and RemoveDriverInfobox. RemoveLine clears every polyline on the map and pushes back
        /// only the lines still in dictLines, so route lines drawn by MapRoute are not put back.
        /// </summary>
        public static async void RemoveDriver(string driver, WebView2 webView)
        {
            // The driver string must match exactly what was passed when the pin was added, because
            // the page compares pushpin titles with ===.
            string script = "RemoveDriver('" + EscapeScriptString(driver) + "');";
            
            // A failure is logged and not rethrown, so the caller does not learn that the driver
            // may still be on the map.
            try
            {
                // The page's removal runs once per call, with no wait for any earlier call still
                // in flight.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // The error message names the removal step.
                Logging.WriteLogLine("Exception removing driver: " + e.ToString());
            }
        }

        /// <summary>
        /// Calls the page's RemoveAllDrivers, which runs RemoveDriver for every key in dictDrivers.
        /// Each of those also takes out that driver's line and infobox.
        /// </summary>
        public static async void RemoveAllDrivers(WebView2 webView)
        {
            // Takes no arguments, so nothing needs escaping.
            string script = "RemoveAllDrivers();";

            // Failures are logged like the other removals.
            try
            {
                // Only drivers recorded in dictDrivers are removed. A pushpin added without an
                // entry in that dictionary stays on the map.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // Logs the failure and returns.
                Logging.WriteLogLine("Exception removing all drivers: " + e.ToString());
            }
        }

        //
        // Trips      
        //
        
        public static async void MapTripsPU(List<string> tripIds, List<string> titles, List<string> descriptions, List<GpsPoint> points, WebView2 webView, bool showInfoBox)
        {
            // Picks the page function by showInfoBox: MapPUTrips adds a pin and an infobox for
            // each trip, and MapPUTripsWithoutInfoBox only the pin. Each trip adds five arguments
            // in a fixed order (latitude, longitude, trip id, title, description), and the page
            // walks them in steps of five. titles, descriptions and points must have at least as
            // many items as tripIds, and no trip id, title or description may be null, because
            // each is trimmed.
            string script = showInfoBox ? "MapPUTrips(" : "MapPUTripsWithoutInfoBox(";
            // The index i selects the same trip from all four lists, so the lists must be in the
            // same order.
            for (int i = 0; i < tripIds.Count; ++i)
            {
                // Two trips give MapPUTrips(-34.9,139.3,'T1','Pickup A','desc
                // A',-34.8,139.2,'T2','Pickup B','desc B', before the trim below. Ids, titles and
                // descriptions are trimmed so that they match the trimmed values that the removal
                // calls compare against.
                script = script + points[i].Latitude.ToString(CultureInfo.InvariantCulture) + "," + points[i].Longitude.ToString(CultureInfo.InvariantCulture) + ",'" +
                    EscapeScriptString(tripIds[i].Trim()) + "','" + EscapeScriptString(titles[i].Trim()) + "','" + EscapeScriptString(descriptions[i].Trim()) + "',";
            }
            // Drops the final comma. This assumes at least one trip was added, because with none
            // the character removed is the opening parenthesis.
            script = script.Substring(0, script.Length - 1);
            // Closes the call after the last trip's description.
            script += ");";

            // A script failure is logged and the method returns.
            try
            {
                // All the trips go to the page in one script.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // Logs the failure under a message naming pickup trips.
                Logging.WriteLogLine("Exception mapping pu trips: " + e.ToString());
            }
        }

        /// <summary>
        /// Strips every apostrophe from a string that is not blank and contains one, and logs the
        /// before and after values. "O'Brien St" becomes "OBrien St". A null, empty or
        /// whitespace-only string is returned as it came in. Only the single-trip methods apply it,
        /// to descriptions, before escaping.
        /// </summary>
        private static string CleanString(string str)
        {
            // By default the input is returned unchanged.
            string cleanStr = str;

            // Strings.IsNotNullOrWhiteSpace is checked first, so Contains is never called on a
            // null string.
            if (Strings.IsNotNullOrWhiteSpace(str) && str.Contains('\''))
            {
                // Replace removes every apostrophe, not just the first.
                cleanStr = str.Replace("'", "");
                // Each change is written to the log, so descriptions that were altered can be
                // traced.
                Logging.WriteLogLine("Cleaning string: " + str + " to " + cleanStr);
            }

            // Either the original string or the copy without apostrophes.
            return cleanStr;
        }

        /// <summary>
        /// Makes a string safe to place between single quotes in script text. Backslashes are
        /// doubled first, so the backslashes added by the later replacements are not doubled again.
        /// A value of a\b'c becomes a\\b\'c. Carriage returns and line feeds become \r and \n
        /// because a raw line break cannot appear inside a JavaScript string literal. A null input
        /// returns null, which string concatenation in C# then treats as empty, so the page
        /// receives ''.
        /// </summary>
        private static string EscapeScriptString(string str)
        {
            // The null-conditional operator stops the chain at the first step when str is null.
            return str?.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// Adds one pickup pin through the page's MapPUTrip. The description is passed in the
        /// page's title position, so it becomes the pushpin title that RemoveTrip later compares
        /// against. The page stores the pin in dictPUTrips under the trimmed trip id and ignores a
        /// second call with the same id. A null tripId or description throws on Trim before any
        /// script is built.
        /// </summary>
        public static async void MapPUTrip(string tripId, string description, GpsPoint point, WebView2 webView)
        {
            // The description is trimmed, has its apostrophes removed, and is then escaped, so the
            // pin title has no apostrophes at all.
            string script = "MapPUTrip(" + point.Latitude.ToString(CultureInfo.InvariantCulture) + "," + point.Longitude.ToString(CultureInfo.InvariantCulture) + ",'" + EscapeScriptString(tripId.Trim()) + "','" + 
                EscapeScriptString(CleanString(description.Trim())) + "');";

            // The full script is logged before it runs.
            Logging.WriteLogLine("DEBUG script: " + script);

            // Failures are logged instead of thrown.
            try
            {
                // The pin uses the page's custom pickup icon with its anchor at (15, 24).
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // The message names pickup trips, shared with the stop-number variant below.
                Logging.WriteLogLine("Exception mapping pu trip: " + e.ToString());
            }
        }

        /// <summary>
        /// Adds a pickup pin that shows a stop number, through the page's MapPUTripWithStopNumber.
        /// The page draws it in green with the number as the pin's text, stores it in dictPUTrips
        /// under the trimmed trip id, and skips ids already there. The description again becomes
        /// the pin title.
        /// </summary>
        public static async void MapPUTripWithStopNumber(string tripId, string description, GpsPoint point, int stopNumber, WebView2 webView)
        {
            // The stop number is sent as a quoted string, so 3 arrives as '3'. The Trim on the
            // number's text changes nothing, since an int's text has no surrounding spaces.
            string script = "MapPUTripWithStopNumber(" + point.Latitude.ToString(CultureInfo.InvariantCulture) + "," + point.Longitude.ToString(CultureInfo.InvariantCulture) + ",'" + EscapeScriptString(tripId.Trim()) + "','" +
                EscapeScriptString(CleanString(description.Trim())) + "','" + stopNumber.ToString().Trim() + "');";

            // The log line shows the stop number as it was placed in the script.
            Logging.WriteLogLine("DEBUG script: " + script);

            // Failures are logged and the method returns.
            try
            {
                // One pin per call. Sending several stops means one script each.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // Uses the same message as MapPUTrip, so the log does not show which of the two
                // failed.
                Logging.WriteLogLine("Exception mapping pu trip: " + e.ToString());
            }
        }

        /// <summary>
        /// The delivery counterpart of MapTripsPU. It picks MapDelTrips (pin plus infobox) or
        /// MapDelTripsWithoutInfoBox (pin only), with five arguments per trip in the same order.
        /// The page stores delivery pins in dictDelTrips and infoboxes in dictDelTripsInfoboxes,
        /// keyed by trip id. The same list-length and non-null rules apply.
        /// </summary>
        public static async void MapTripsDel(List<string> tripIds, List<string> titles, List<string> descriptions, List<GpsPoint> points, WebView2 webView, bool showInfoBox)
        {
            // The function name is chosen once and applies to every trip in the call.
            string script = showInfoBox ? "MapDelTrips(" : "MapDelTripsWithoutInfoBox(";
            // The index walks tripIds, so extra items in the other lists are ignored.
            for (int i = 0; i < tripIds.Count; ++i)
            {
                // Values are trimmed the same way as in the pickup version, so removal by trimmed
                // id and title matches.
                script = script + points[i].Latitude.ToString(CultureInfo.InvariantCulture) + "," + points[i].Longitude.ToString(CultureInfo.InvariantCulture) + ",'" +
                    EscapeScriptString(tripIds[i].Trim()) + "','" + EscapeScriptString(titles[i].Trim()) + "','" + EscapeScriptString(descriptions[i].Trim()) + "',";
            }
            // The last comma is kept, so the call ends ",);", which JavaScript accepts. With no
            // trips the script becomes MapDelTrips(); and the page's loop does nothing.
            script += ");";

            // Failures are logged.
            try
            {
                // All the delivery trips go to the page in one script.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // The message names delivery trips.
                Logging.WriteLogLine("Exception mapping del trips: " + e.ToString());
            }
        }

        /// <summary>
        /// Adds one delivery pin through the page's MapDelTrip, with the page's custom delivery
        /// icon and 'blue' as its colour. It works like MapPUTrip: the description becomes the pin
        /// title, the pin is stored in dictDelTrips under the trimmed trip id, and duplicate ids
        /// are ignored.
        /// </summary>
        public static async void MapDelTrip(string tripId, string description, GpsPoint point, WebView2 webView)
        {
            // The description is trimmed, has its apostrophes removed and is escaped. The trip id
            // is only trimmed and escaped.
            string script = "MapDelTrip(" + point.Latitude.ToString(CultureInfo.InvariantCulture) + "," + point.Longitude.ToString(CultureInfo.InvariantCulture) + ",'" + EscapeScriptString(tripId.Trim()) + "','" +
                EscapeScriptString(CleanString(description.Trim())) + "');";

            // The exact script is logged before it runs.
            Logging.WriteLogLine("DEBUG script: " + script);

            // Failures are logged rather than thrown.
            try
            {
                // The page places the pin at the given point with anchor (15, 24).
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // The message is shared with MapDelTripWithStopNumber.
                Logging.WriteLogLine("Exception mapping del trip: " + e.ToString());
            }
        }

        /// <summary>
        /// Adds a delivery pin in blue with the stop number as its text. It is stored in
        /// dictDelTrips, so it blocks a later MapDelTrip or MapPUDelTripWithStopNumber for the same
        /// trip id until RemoveTrip runs.
        /// </summary>
        public static async void MapDelTripWithStopNumber(string tripId, string description, GpsPoint point, int stopNumber, WebView2 webView)
        {
            // The stop number is sent as a quoted string, as in the pickup version.
            string script = "MapDelTripWithStopNumber(" + point.Latitude.ToString(CultureInfo.InvariantCulture) + "," + point.Longitude.ToString(CultureInfo.InvariantCulture) + ",'" + EscapeScriptString(tripId.Trim()) + "','" +
                EscapeScriptString(CleanString(description.Trim())) + "','" + stopNumber.ToString().Trim() + "');";

            // Logs the script, stop number included.
            Logging.WriteLogLine("DEBUG script: " + script);

            // Failures are logged.
            try
            {
                // One pin per call.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // Shares its message with MapDelTrip.
                Logging.WriteLogLine("Exception mapping del trip: " + e.ToString());
            }
        }

        /// <summary>
        /// Calls the page's MapPUDelTripWithStopNumber, which draws a red pin with the stop number
        /// as its text. It stores the pin in dictDelTrips, not dictPUTrips, under the trimmed trip
        /// id. So an existing delivery pin for the id makes this call do nothing, and this pin
        /// blocks a later delivery pin for the same id.
        /// </summary>
        public static async void MapPUDelTripWithStopNumber(string tripId, string description, GpsPoint point, int stopNumber, WebView2 webView)
        {
            // The arguments are built in the same order and with the same cleaning as the other
            // stop-number methods.
            string script = "MapPUDelTripWithStopNumber(" + point.Latitude.ToString(CultureInfo.InvariantCulture) + "," + point.Longitude.ToString(CultureInfo.InvariantCulture) + ",'" + EscapeScriptString(tripId.Trim()) + "','" +
                EscapeScriptString(CleanString(description.Trim())) + "','" + stopNumber.ToString().Trim() + "');";

            // The script is logged before it runs.
            Logging.WriteLogLine("DEBUG script: " + script);

            // Failures are logged.
            try
            {
                // One pin per call.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // The message names the combined pickup/delivery step.
                Logging.WriteLogLine("Exception mapping pu/del trip: " + e.ToString());
            }
        }

        /// <summary>
        /// Opens a pickup infobox through the page's MapPUTripInfobox, which keeps one infobox per
        /// trip id in dictPUTripsInfoboxes and draws it 24 pixels to the right of the point. The
        /// trip id is the HTML-encoded title. The content is trimmed and escaped but keeps its
        /// apostrophes and is inserted as markup. A null content throws on Trim.
        /// </summary>
        public static async void MapPUTripInfobox(string tripId, string content, GpsPoint point, WebView2 webView)
        {
            // Unlike the single-pin methods, content is not passed through CleanString, so
            // apostrophes reach the page escaped as \'.
            string script = "MapPUTripInfobox(" + point.Latitude.ToString(CultureInfo.InvariantCulture) + "," + point.Longitude.ToString(CultureInfo.InvariantCulture) + ",'" +
                EscapeScriptString(tripId.Trim()) + "','" + EscapeScriptString(content.Trim()) + "');";
            // Failures are logged.
            try
            {
                // Any number of infoboxes can be open at once, one per trip id.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // The message names pickup infoboxes.
                Logging.WriteLogLine("Exception mapping pu trip infobox: " + e.ToString());
            }
        }

        /// <summary>
        /// Opens a delivery infobox, keyed by trip id in dictDelTripsInfoboxes. It is otherwise the
        /// same as MapPUTripInfobox, with the same 24-pixel offset and the same handling of
        /// content.
        /// </summary>
        public static async void MapDelTripInfobox(string tripId, string content, GpsPoint point, WebView2 webView)
        {
            // The same trimming and escaping as the pickup infobox.
            string script = "MapDelTripInfobox(" + point.Latitude.ToString(CultureInfo.InvariantCulture) + "," + point.Longitude.ToString(CultureInfo.InvariantCulture) + ",'" +
                EscapeScriptString(tripId.Trim()) + "','" + EscapeScriptString(content.Trim()) + "');";
            // Failures are logged.
            try
            {
                // Repeat calls for a trip id that already has a delivery infobox are ignored by
                // the page.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // The message names delivery infoboxes.
                Logging.WriteLogLine("Exception mapping del trip infobox: " + e.ToString());
            }
        }

        /// <summary>
        /// Removes a trip's pins and infoboxes. The page deletes the id from both dictPUTrips and
        /// dictDelTrips, removes every pushpin whose title equals either title or tripId (stepping
        /// the index back after each removal so the next item is not skipped), then removes the
        /// pickup and delivery infoboxes. The values are escaped but not trimmed here, so callers
        /// must pass the same trimmed strings the mapping methods sent.
        /// </summary>
        public static async void RemoveTrip(string tripId, string title, WebView2 webView)
        {
            // Both values go through EscapeScriptString, so an apostrophe in the title survives
            // and can match a pin title that kept its apostrophe.
            string script = "RemoveTrip('" + EscapeScriptString(tripId) + "','" + EscapeScriptString(title) + "');";
            // Failures are logged with the trip id.
            try
            {
                // Because every matching pushpin is removed, pins of other trips that share the
                // same title text are removed as well.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // The trip id is included in the log so that a failed removal can be traced to one
                // trip.
                Logging.WriteLogLine("Exception removing trip: " + tripId + ", " + e.ToString());
            }
        }

        /// <summary>
        /// Removes many trips in one script. For each trip it sends two pairs, the id with its
        /// pickup title and the id with its delivery title, and the page's RemoveTripsForDriver
        /// calls RemoveTrip on each pair in steps of two. puTitles and delTitles must be at least
        /// as long as tripIds, with no null items.
        /// </summary>
        public static async void RemoveTripsForDriver(List<string> tripIds, List<string> puTitles, List<string> delTitles, WebView2 webView)
        {
            // The pairs are appended one after another into a flat argument list.
            string script = "RemoveTripsForDriver(";
            // Index i selects matching items from the three lists.
            for (int i = 0; i < tripIds.Count; i++)
            {
                // For trip T1 with titles "P" and "D", these two lines add 'T1','P','T1','D', to
                // the text.
                script = script + "'" + EscapeScriptString(tripIds[i].Trim()) + "','" + EscapeScriptString(puTitles[i].Trim()) + "',";
                // The id is repeated, so each pair stands alone when the page reads the arguments
                // two at a time.
                script = script + "'" + EscapeScriptString(tripIds[i].Trim()) + "','" + EscapeScriptString(delTitles[i].Trim()) + "',";
            }

            // Removes the final comma, which assumes at least one trip; with none, the character
            // removed is the opening parenthesis.
            script = script.Substring(0, script.Length - 1);
            // Closes the call after the last pair.
            script += ");";

            // Failures are logged.
            try
            {
                // All removals for the driver run in one script.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // Logs the failure for the whole batch.
                Logging.WriteLogLine("Exception all trips for driver: " + e.ToString());
            }
        }

        /// <summary>
        /// Calls the page's RemoveAllTrips, which runs RemoveTrip for every key in dictPUTrips and
        /// then in dictDelTrips, passing each stored pin's own title. Pins that are not in those
        /// dictionaries are left on the map.
        /// </summary>
        public static async void RemoveAllTrips(WebView2 webView)
        {
            // Takes no arguments.
            string script = "RemoveAllTrips();";
            // Failures are logged.
            try
            {
                // One script clears all recorded trips.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // The message names the remove-all step.
                Logging.WriteLogLine("Exception removing all trips: " + e.ToString());
            }
        }

        /// <summary>
        /// Calls the page's RemoveAllLines, which removes every polyline entity, both driver tracks
        /// and route lines, stepping the index back after each removal. dictLines is not cleared,
        /// so a later RemoveLine for any driver pushes the lines still stored there back onto the
        /// map.
        /// </summary>
        public static async void RemoveAllLines(WebView2 webView)
        {
            // Takes no arguments.
            string script = "RemoveAllLines();";
            // Failures are logged.
            try
            {
                // Only polylines are removed. Pushpins and infoboxes stay on the map.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // The message names the line-removal step.
                Logging.WriteLogLine("Exception removing all lines: " + e.ToString());
            }
        }

        /// <summary>
        /// Calls the page's RemoveEverything, which clears all map entities. The page's
        /// dictionaries are not emptied, so a later add for a driver or trip id still recorded
        /// there is skipped until the matching remove call deletes the entry.
        /// </summary>
        public static async void RemoveEverything(WebView2 webView)
        {
            // Takes no arguments.
            string script = "RemoveEverything();";
            // Failures are logged.
            try
            {
                // Entities are cleared in one call in the page.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // The message names the clear-all step.
                Logging.WriteLogLine("Exception removing everything: " + e.ToString());
            }
        }

        /// <summary>
        /// Moves the map centre to a point through the page's CentreMapOnPoint, which sets only the
        /// centre and leaves the zoom level unchanged.
        /// </summary>
        public static async void CentreMapOnPoint(GpsPoint point, WebView2 webView)
        {
            // The opening of the call. The coordinates are added next, without quotes, as numbers.
            string script = "CentreMapOnPoint(";
            // Invariant formatting keeps the two numbers as two arguments, for example
            // CentreMapOnPoint(-34.9,139.3);.
            script = script + point.Latitude.ToString(CultureInfo.InvariantCulture) + "," + point.Longitude.ToString(CultureInfo.InvariantCulture);
            // Closes the call.
            script += ");";

            // The only await in this method, and it sits outside any try block.
            await webView.CoreWebView2.ExecuteScriptAsync(script);
        }

        // 
        // Routes
        //

        public static async void MapRoutes(List<Protocol.Data.Maps.Route.Leg> legs, WebView2 webView)
        {
            // Draws each leg of a route as its own red polyline, so a route with three legs gives
            // three separate lines. The page does not record these lines in any dictionary, so
            // only RemoveAllLines, RemoveEverything, or a RemoveLine call that clears every
            // polyline, takes them off the map.
            foreach (Protocol.Data.Maps.Route.Leg leg in legs)
            {
                // A fresh call is started for every leg.
                string script = "MapRoute(";
                // Each step adds two points, its start and its end, so a leg with n steps sends 2n
                // points.
                foreach (Protocol.Data.Maps.Route.Step step in leg.Steps)
                {
                    // The start point is sent as a quoted "lat,lon" string, such as '-34.9,139.3',
                    // which the page splits on ','.
                    script = script + "'" + step.StartLocation.Latitude.ToString(CultureInfo.InvariantCulture) + "," + step.StartLocation.Longitude.ToString(CultureInfo.InvariantCulture) + "',";
                    // The end point is added right after the start, so the polyline runs start,
                    // end, next start, next end, in step order.
                    script = script + "'" + step.EndLocation.Latitude.ToString(CultureInfo.InvariantCulture) + "," + step.EndLocation.Longitude.ToString(CultureInfo.InvariantCulture) + "',";
                }
                // The trailing comma before ");" is accepted by JavaScript. A leg with no steps
                // sends MapRoute(); and the page draws a polyline with no points.
                script += ");";

                // A failure on one leg is logged and the loop goes on to the next leg.
                try
                {
                    // Each leg is awaited before the next is built, so legs are drawn in list
                    // order.
                    await webView.CoreWebView2.ExecuteScriptAsync(script);
                }
                catch (Exception e)
                {
                    // The message is the same for every leg, so the log does not show which leg
                    // failed.
                    Logging.WriteLogLine("Exception mapping routes: " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Puts every step of every leg into one MapRoute call, so the whole route becomes a single
        /// polyline. A variant of MapRoutes, which draws one polyline per leg.
        /// </summary>
        public static async void MapRoutes_V1(List<Protocol.Data.Maps.Route.Leg> routes, WebView2 webView)
        {
            // One call is started for the whole list.
            string script = "MapRoute(";
            // The legs are added in list order, so the line joins the end of one leg to the start
            // of the next.
            foreach (Protocol.Data.Maps.Route.Leg route in routes)
            {
                // Each step adds its start point and then its end point.
                foreach (Protocol.Data.Maps.Route.Step leg in route.Steps)
                {                  
                    // Coordinates use the invariant culture, so the comma inside each quoted pair
                    // is the only separator the page splits on.
                    script = script + "'" + leg.StartLocation.Latitude.ToString(CultureInfo.InvariantCulture) + "," + leg.StartLocation.Longitude.ToString(CultureInfo.InvariantCulture) + "',";
                    // The end point follows the start point of the same step.
                    script = script + "'" + leg.EndLocation.Latitude.ToString(CultureInfo.InvariantCulture) + "," + leg.EndLocation.Longitude.ToString(CultureInfo.InvariantCulture) + "',";
                }
            }
            // Closes the single call. An empty list sends MapRoute();.
            script += ");";

            // Failures are logged.
            try
            {
                // The entire route goes to the page in one script.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // The message is shared with MapRoutes.
                Logging.WriteLogLine("Exception mapping routes: " + e.ToString());
            }            
        }

        /// <summary>
        /// Draws one leg as one red polyline through its step start and end points. It gives the
        /// same result as one pass of the MapRoutes loop.
        /// </summary>
        public static async void MapRoute(Protocol.Data.Maps.Route.Leg route, WebView2 webView)
        {
            // One call for the single leg.
            string script = "MapRoute(";
            // Steps are added in order, two points each.
            foreach (Protocol.Data.Maps.Route.Step leg in route.Steps)
            {
                // The start point, quoted, in the "lat,lon" form the page splits on ','.
                script = script + "'" + leg.StartLocation.Latitude.ToString(CultureInfo.InvariantCulture) + "," + leg.StartLocation.Longitude.ToString(CultureInfo.InvariantCulture) + "',";
                // The end point of the same step.
                script = script + "'" + leg.EndLocation.Latitude.ToString(CultureInfo.InvariantCulture) + "," + leg.EndLocation.Longitude.ToString(CultureInfo.InvariantCulture) + "',";
            }

            // Closes the call. The trailing comma before it is accepted by JavaScript.
            script += ");";

            // Failures are logged.
            try
            {
                // The resulting polyline is not stored in any page dictionary.
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception e)
            {
                // The message names the single-route step.
                Logging.WriteLogLine("Exception mapping route: " + e.ToString());
            }
        }

        /// <summary>
        /// A standalone HTML page that loads the map control, decodes a point-compressed location
        /// string with Microsoft.Maps.PointCompression, draws it as a red polyline, fits the view
        /// to it, then encodes the locations again and alerts whether the result matches the input.
        /// It is kept as a C# verbatim string, so any double quote inside the page must be written
        /// doubled.
        /// </summary>
        public static readonly string TestHtml = @"

<!DOCTYPE html>
<html>
<head>
    <title></title>
    <meta charset=""utf-8"" />
	<script type='text/javascript'>
    function GetMap() {
        var map = new Microsoft.Maps.Map('#myMap', {
            credentials: ‘[BING_MAPS_KEY]’
        });

        var encodedString = 'x90uhio4sQmhuGwxrGz8sGp-zP5ooKpx9Eiz7Ip2vFko8E56xEl-zEyhkG';

        //Decode the encoded string.
        var locs = Microsoft.Maps.PointCompression.decode(encodedString);

        //Display the locations as a polyline on the map so we can see what it looks like.
        var p = new Microsoft.Maps.Polyline(locs, {
            strokeColor: 'red',
            strokeThickness: 5
        });
        map.entities.push(p);

        //Set the view of the map over the polyline.
        map.setView({ bounds: Microsoft.Maps.LocationRect.fromLocations(locs) });

        //Encode the locations.
        var newEncodedString = Microsoft.Maps.PointCompression.encode(locs);

        //Verify that the encoded string and new encoded string match.
        if (encodedString === newEncodedString) {
            alert('Correctly encoded locations.');
        } else {
            alert('Incorrectly encoded locations.');
        }
    }
    </script>
    <script type='text/javascript' src='http://www.bing.com/api/maps/mapcontrol?callback=GetMap' async defer></script>
</head>
<body>
    <div id=""myMap"" style=""position:relative;width:600px;height:400px;""></div>
</body>
</html>



";


        /// <summary>
        /// The page that the methods above script. GetMap creates the map at zoom 10 and loads the
        /// traffic module hidden until ShowTraffic(true) is called. Top-level dictionaries keyed by
        /// driver name or trip id hold pins, lines and infoboxes, and the add functions skip keys
        /// already present. Each public function takes its arguments by position, the list-style
        /// ones reading arguments in fixed strides. A document click listener posts {Key: 'click',
        /// Value: element name, id or tag} to the host through window.chrome.webview.postMessage.
        /// As a verbatim string, every double quote inside must be doubled.
        /// </summary>
        public static readonly string Html = @"
<!DOCTYPE html>
<html>
<head>
    <title></title>
    <meta charset="" utf-8"" />

    <!--
        This file holds the html and javascript for the MapBrowser's WebView2.
        i've put it here so that one gets the assistance of an intelligent editor.
        To use, copy this into the Html string in MapBrowserModel.

        Note: All double-quotes must be doubled, as in charset=""utf-8"".
    -->

    <script type='text/javascript'>
        var map, dynamicLabelLayer, trafficManager;
        var transparentIcon = '<svg xmlns=""http://www.w3.org/2000/svg""></svg>';
        var labelPushpinTemplate = '<svg xmlns=""http://www.w3.org/2000/svg"" width=""{width}"" height=""{height}""><text x=""{x}"" y=""{y}"" style=""font-size:{fontSize}px;fill:{textColor};font-family:{fontFamily}"" text-anchor=""middle"">{text}</text></svg>';

        //Define an HTML template for a custom infobox.
        var infoboxTemplate = '<div class=""customInfobox""><div class=""title"">{title}</div>{description}</div>';

        function encodeHtml(text) {
            return String(text).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/""/g, '&quot;').replace(/'/g, '&#39;');
        }

        function fillInfoboxTemplate(title, content) {
            return infoboxTemplate.replace(/\{title\}|\{description\}/g, function (m) {
                return m === '{title}' ? encodeHtml(title) : content;
            });
        }

        // Dictionary to hold active drivers on live map
        var dictDrivers = {};

        // Dictionary to hold driver's lines
        var dictLines = {};

        // Dictionary to hold trips
        // var dictTrips = {};
        var dictPUTrips = {};
        var dictDelTrips = {};

        var dictDriversInfoboxes = {};

        // var dictTripsInfoboxes = {};
        var dictPUTripsInfoboxes = {};
        var dictDelTripsInfoboxes = {};

        function GetMap() {
            map = new Microsoft.Maps.Map('#myMap', {
                zoom: 10
            });

            //Load traffic module but don't show.
            Microsoft.Maps.loadModule('Microsoft.Maps.Traffic', function () {
                //Create an instance of the traffic manager and bind to map.
                trafficManager = new Microsoft.Maps.Traffic.TrafficManager(map);

                //Display the traffic data layer.
                //trafficManager.show();
            });

            // Placeholder for traffic layer
            /*@1*/

            // Placeholder for driver's pins
            /*@2*/
            /*            var loc = new Microsoft.Maps.Location(-37.813938140869141, 144.96342468261719);
                        var pin = new Microsoft.Maps.Pushpin(loc, {title: 'driver', color: 'red'});
                        map.entities.push(pin);
                        map.setView({center: loc, zoom: 15});
            */

            // MapDriver(-37.813938140869141, 144.96342468261719, 'driver', 'red');

            /*
                        // Show current location
                        //Request the user's location
                        navigator.geolocation.getCurrentPosition(function (position) {
                        var loc = new Microsoft.Maps.Location(
                            position.coords.latitude,
                            position.coords.longitude);

                        //Add a pushpin at the user's location.
                        var pin = new Microsoft.Maps.Pushpin(loc, {
                            color: 'red',
                            title: 'title'
                        });
                        map.entities.push(pin);
                        //Center the map on the user's location.
                        map.setView({ center: loc, zoom: 15 });
            */

            /*
                        pushpin = new Microsoft.Maps.Pushpin(map.getCenter(), {
                            icon: '<svg xmlns:svg=""http://www.w3.org/2000/svg"" xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" width=""25"" height=""40""><circle cx=""12.5"" cy=""14.5"" r=""10"" fill=""{color}""/><image x=""0"" y=""0"" height=""40"" width=""25"" xlink:href=""data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABkAAAAnCAYAAAGNntMoAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAACxMAAAsTAQCanBgAAAPBSURBVEhLtZY/SGRXFMaHpE0bSJVkt8oKAf+CKytispGIjY1NcGXF/QM2wlYLgyCC+bPYpUhSCgZiJhapxEAKC0HE3cUtBLETFrExG2zMkPHm+5059/nmvTG+bHY+OL57vvOd79775s4dSzmMjY297cP6uKur67Pz8/NPFYOMrXJ0dBQIS5qis7PzgQ9LJfXesEEI4baSTzCLxIVJQzI6OmpJJGOO8wsbZJDwh4eHQRM8VzxV8w65FSK6u7vvYMvTqUb09vY2dkRoji7C0zqwSsPI4+NjGyj/KG7fuESRgnH8EeL7sXcEUero6PgclYhnyncYR44VfYwKMDYywvn8Xnp6egLhaUHI/8f19XU3rYMc3iUXwB4w1sq/9/gujuFroXaxDB2uJ7HhKqBDz5J++y9N6C1ZWFiIS/smhupfExp/pfgyrUugaadWV1c5YS+dMpDDU3cqj6GhIVaRgNxL/461tTVr4OnU1dAhuVmr1QJPp1oAbgm91i8Ud51qDr2ZWxMTE+H09NT2AqrVaoCj5rI6RJTTX1zXJzk1NJawhN3d3aSozyJ31gAGdqlx6FSoOk/DjXQ4bbADurS0VPi9m/bg4KBwg2m3trYKN5h2enraGrSn24TWzSVNJPcHgca0el2PeQMiLz3yPNGgpbE0MDBAHi/UZ4qnMUTvUENj4oi+vj743H7gqHnaCC7dLC69iIE+mPc43mnAebk5ZmdnXRoCY6cvB5eb65tfdFlwwE5OTgJhh60IJicnA+Hp1dBGbxKethD6lRzQcfiJ78H4+Hgol8uBW3Fubs5yeOrovKUY1PRocHDQ7jSgI9Vwo2ZBHR16+uj3Uh78tg8PDwd+c4HTBhlxltPBubaxSwxn539ZPz65/xU0e3l+fj5nDmQ0Kfpus4g1lyYQF/DD1wgNbk1NTcEXPxYFgB+++DPJ79vb2y2ZBF/8+Qo939/fb8kk+OLPTp5w88ZJ9Liud30tHeI+zIb4D7Ih/n0iToIv/vbd5rzzv6+EVcVD1R+kQ9z9bJ6Ke9k4+ftVVTr7HjXcF9rWrxsbG9RsRxL/4lGJodLP2aePVwj6lAd88CPPQVt7NDIyEvb29tAmn5EM/iREvYqh/A/CJWZOH/34OH05tM12CX+oVFjs1UCHnj63KA41Pl5cXHSr5qCOzlteDzJY29zcdMtGwFN36eujra3tnf7+/nB2dubWF4Cn7tL/B52UkZmZGbeugxzeJW8GMvx2ZWXFJuBJ7qU3C13fU1DBUZJm0s5XqsSUo1N2D1ahLVauu10fgaAqdmaXZxYNQeKHCTZ6ncNJ36+rI57HIQo0oUD0VwKp/GQlzHM1c3eBcTl9IvNDYpsWq/X2A3VBFT29W0Kc2fuq/Eh03J8CFr4qtKstuSZ6+CD8pN4HoVLQlhNQTLmjRNhbo+1tY3b7b3WQ7gBBgBYLiEwMsbaAAAAAElFTkSuQmCC""/></svg>',
                            color: 'red',
                            title: 'title'
                        });
              //              anchor: new Microsoft.Maps.Point(12, 40)
                        map.entities.push(pushpin);
            */
            /*
                        //Generate some random locations within the current map view for our labels.
                        var locs = Microsoft.Maps.TestDataGenerator.getLocations(4, map.getBounds());

                        //Title pushpin label.
                        var titlePushpin = new Microsoft.Maps.Pushpin(locs[0], {
                            icon: transparentIcon,
                            title: 'Title label'
                        });
                        map.entities.add(titlePushpin);

                        //Text pushpin label. Made red so it is easier to see.
                        var textPushpin = createLabelPushpin(locs[1], 'Text label', 'red');
                        map.entities.add(textPushpin);

                        //Zoom based pushpin labels.
                        //For efficiency we will use a layer for these labels and add a zoom level range as metadata to each pushpin.
                        //This will result in only one map event firing as the map moves rather than a map event for each label being fired as the map moves.

                        //Create a layer to store dynamic labels.
                        dynamicLabelLayer = new Microsoft.Maps.Layer();
                        map.layers.insert(dynamicLabelLayer);

                        //Create a label pushpins that are limited to certain zoom levels and change color based on map view.
                        var dynamicLabelPushpin = createLabelPushpin(locs[2], 'Dynamic Label 1');
                        dynamicLabelPushpin.metadata.zoomRange = {
                            min: 10,
                            max: 15
                        };
                        dynamicLabelLayer.add(dynamicLabelPushpin);

                        var dynamicLabelPushpin2 = createLabelPushpin(locs[3], 'Dynamic Label 2');
                        dynamicLabelPushpin2.metadata.zoomRange = {
                            min: 1,
                            max: 10
                        };
                        dynamicLabelLayer.add(dynamicLabelPushpin2);



                        //Have the label logic run once initially.
                        updateDynamicLabels();

                        //Add viewchangeend and maptypechanged events to the map which filters the map labels based on zoom level and changes their style based on the map style.
                        Microsoft.Maps.Events.addHandler(map, 'viewchangeend', updateDynamicLabels);
                        Microsoft.Maps.Events.addHandler(map, 'maptypechanged', updateDynamicLabels);
            */
        }

        //
        // Public methods to be called by MapBrowser.
        //

        function ShowTraffic(show) {
            if (show == true) {
                trafficManager.show();
            }
            else {
                trafficManager.hide();
            }
        }

        //
        // Drivers
        //

        function MapDriver(latitude, longitude, driver, color) {
            // Check that it doesn't exist
            if (!dictDrivers[driver]) {
                //alert(""driver in dictDrivers"");
                var loc = new Microsoft.Maps.Location(latitude, longitude);
                // icon: '<svg xmlns:svg=""http://www.w3.org/2000/svg"" xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" width=""24"" height=""24""><image x=""0"" y=""0"" height=""24"" width=""24"" xlink:href=""data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAADAAAAAwCAYAAABXAvmHAAAABHNCSVQICAgIfAhkiAAAAAlwSFlzAAAOxAAADsQBlSsOGwAAAZFJREFUaIHtmDFOwzAUhj8idsRFEKCgMkZiYKpKD8AAIxyClCuw04UdVqRK7VhWbsGCxFqEYMiLSIJx7CRNnMq/9FT32fntr8+yq4CXl5eXC4qB75YibnLhQZNmXWgjASbAVsMxaROgV/IAFXSD/pR6Bw5NzVyswC4wwxDCRQCwgOgCQHfKHQMfMs4IwrUKvACnWEC4BgCWEC4CgAWEqwBgCOEyABhAuA4A/0PsQz8AQA1xBv0BgATirpjsEwDAVzHRN4A/8gBdywN0LROAADgnuTzeJGaSa+IHqOW/XdK/AzwDg0L+ROKa/AVjq9r+OsIAeFKYZzWQMVUq0Yi/buIhEEn7E5gCRxJTySFjhgYLXou/agtFJO8vx5ncA3CZ+Z62L+TzFjjQLDYqtKv6Z31yitG/6ggVz4Qlz9hEFf8YNuAYTbfQQtE3BvakfUW+xGku1SvwaDl3Xf9F2QQjfsu1Au5JyhpKe5XpH1ktvR1/AmBO+f6dU/0YXac/kFw0S435Usa46g84/lfCy8vLq1v9AMiCx5+GMb8HAAAAAElFTkSuQmCC""/></svg>',
                var pin = new Microsoft.Maps.Pushpin(loc,
                    {
                        icon: '<svg xmlns:svg=""http://www.w3.org/2000/svg"" xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" width=""24"" height=""24""><image x=""0"" y=""0"" height=""24"" width=""24"" xlink:href=""data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABgAAAAYCAYAAADgdz34AAAACXBIWXMAAA7EAAAOxAGVKw4bAAAF62lUWHRYTUw6Y29tLmFkb2JlLnhtcAAAAAAAPD94cGFja2V0IGJlZ2luPSLvu78iIGlkPSJXNU0wTXBDZWhpSHpyZVN6TlRjemtjOWQiPz4gPHg6eG1wbWV0YSB4bWxuczp4PSJhZG9iZTpuczptZXRhLyIgeDp4bXB0az0iQWRvYmUgWE1QIENvcmUgNi4wLWMwMDYgNzkuMTY0NzUzLCAyMDIxLzAyLzE1LTExOjUyOjEzICAgICAgICAiPiA8cmRmOlJERiB4bWxuczpyZGY9Imh0dHA6Ly93d3cudzMub3JnLzE5OTkvMDIvMjItcmRmLXN5bnRheC1ucyMiPiA8cmRmOkRlc2NyaXB0aW9uIHJkZjphYm91dD0iIiB4bWxuczp4bXA9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC8iIHhtbG5zOmRjPSJodHRwOi8vcHVybC5vcmcvZGMvZWxlbWVudHMvMS4xLyIgeG1sbnM6cGhvdG9zaG9wPSJodHRwOi8vbnMuYWRvYmUuY29tL3Bob3Rvc2hvcC8xLjAvIiB4bWxuczp4bXBNTT0iaHR0cDovL25zLmFkb2JlLmNvbS94YXAvMS4wL21tLyIgeG1sbnM6c3RFdnQ9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC9zVHlwZS9SZXNvdXJjZUV2ZW50IyIgeG1wOkNyZWF0b3JUb29sPSJBZG9iZSBQaG90b3Nob3AgMjIuMyAoV2luZG93cykiIHhtcDpDcmVhdGVEYXRlPSIyMDIxLTA0LTEyVDExOjI3LTA3OjAwIiB4bXA6TW9kaWZ5RGF0ZT0iMjAyMS0wNC0xMlQxMTozMjoxMC0wNzowMCIgeG1wOk1ldGFkYXRhRGF0ZT0iMjAyMS0wNC0xMlQxMTozMjoxMC0wNzowMCIgZGM6Zm9ybWF0PSJpbWFnZS9wbmciIHBob3Rvc2hvcDpDb2xvck1vZGU9IjMiIHBob3Rvc2hvcDpJQ0NQcm9maWxlPSJzUkdCIElFQzYxOTY2LTIuMSIgeG1wTU06SW5zdGFuY2VJRD0ieG1wLmlpZDpkMWQzMDkyYy01ZjEwLWQ5NGUtYmUxMS1hYTQ4OGZlYzdkNjYiIHhtcE1NOkRvY3VtZW50SUQ9ImFkb2JlOmRvY2lkOnBob3Rvc2hvcDo2NDg1N2FlZC00YmVhLTRiNDktOGI4MS1kOTk2M2JjNWM3NGQiIHhtcE1NOk9yaWdpbmFsRG9jdW1lbnRJRD0ieG1wLmRpZDo0YTMxMjUyMi04ZmQ3LTJkNGEtOGZjNy03MjVmMjlhZTFjY2MiPiA8eG1wTU06SGlzdG9yeT4gPHJkZjpTZXE+IDxyZGY6bGkgc3RFdnQ6YWN0aW9uPSJjcmVhdGVkIiBzdEV2dDppbnN0YW5jZUlEPSJ4bXAuaWlkOjRhMzEyNTIyLThmZDctMmQ0YS04ZmM3LTcyNWYyOWFlMWNjYyIgc3RFdnQ6d2hlbj0iMjAyMS0wNC0xMlQxMToyNy0wNzowMCIgc3RFdnQ6c29mdHdhcmVBZ2VudD0iQWRvYmUgUGhvdG9zaG9wIDIyLjMgKFdpbmRvd3MpIi8+IDxyZGY6bGkgc3RFdnQ6YWN0aW9uPSJzYXZlZCIgc3RFdnQ6aW5zdGFuY2VJRD0ieG1wLmlpZDpkMWQzMDkyYy01ZjEwLWQ5NGUtYmUxMS1hYTQ4OGZlYzdkNjYiIHN0RXZ0OndoZW49IjIwMjEtMDQtMTJUMTE6MzI6MTAtMDc6MDAiIHN0RXZ0OnNvZnR3YXJlQWdlbnQ9IkFkb2JlIFBob3Rvc2hvcCAyMi4zIChXaW5kb3dzKSIgc3RFdnQ6Y2hhbmdlZD0iLyIvPiA8L3JkZjpTZXE+IDwveG1wTU06SGlzdG9yeT4gPC9yZGY6RGVzY3JpcHRpb24+IDwvcmRmOlJERj4gPC94OnhtcG1ldGE+IDw/eHBhY2tldCBlbmQ9InIiPz5ccbuCAAABZklEQVRIie3VsUpcQRQG4G/X1aBgChFEQvqkDIhYh/gQNiqCz6CVRZpslSZPoEXwEQJBxUoJWog2KVKqiJXbGCJ6U+yZuMi917sra5Ufhpl75p/znztnzkwtyzL9RL2v3p9DAFaR9dDeV3HewFiMv2MfL0v4LcxgFi+q/sGXiGi2Iv9D8OfiezSCGswj13Eb4+GKAilvX0OohSvsyMlpo6LTvDXfcIABvMI8fmAad08RGIr+s3beErawHqJTSaSXY5qie7ilG1jAuxCp9ypQhLGLSJA+FikPsr1tOyNm41nRvhu9uKtl+7DiIn5tXA8G6lzMSaTrWQBLOj6Rqd+7+fCUkqVZS8CGbfqSr7JFo1mJDLu7B3mEpgx98+i5+wo/7OHQ3/5F/sgYhZf4ftGgLG2+7Ml+2IhVfshfY4bPf1Q/MbH9CusYB69uXH8BGkFuaEbWsF3qLanvaRiaJfEFH+sRwjgQMLYt3xVv67P0KGZZXyDbyx6yZ6vHiBMfz2c84PZFeLZ+xMmdtjLYtFz8Ff2Zzr9/D0RG7fDL/yMvUaxkrPWPYfvyi8+DXRxR25zOwJ+Sb+7zJCzhnT8WvLaF+BPVfFXncTAAAAAElFTkSuQmCC""/></svg>',
                        title: driver,
                        color: color,
                        anchor: new Microsoft.Maps.Point(24, 24)
                    });
                dictDrivers[driver] = pin;
                map.entities.push(pin);
                // map.setView({ center: loc, zoom: 12 });
                //map.setView({ center: loc }); // No longer setting the centre
            }
            //else {
            //    alert(""driver not in dictDrivers"");
            //}
        }

        // Uses the arguments array instead of named parameters.
        // MapDriverWithLine('DriverWithLine','-34.91226228,139.30101733','-34.91226228,139.30101733','-34.91188356,139.30131494','-34.91193055,139.30110654','-34.91192064,139.30106083','-34.91191953,139.3010498','-34.9119069,139.30106096','-34.9123336,139.30085949',);
        function MapDriverWithLine(driver) {
            if (!dictDrivers[driver]) {
                var locs = [];
                //alert(""arguments.length: "" + arguments.length);
                for (i = 1; i < arguments.length; i++) {
                    var pieces = arguments[i].split(',');
                    var loc = new Microsoft.Maps.Location(pieces[0], pieces[1]);
                    locs.push(loc);
                }

                var line = new Microsoft.Maps.Polyline(locs, {
                    strokeColor: 'red',
                    generalizable: false,
                    strokeThickness: 3
                });
                dictLines[driver] = line;
                map.entities.push(line);
                
                MapDriver(locs[locs.length - 1].latitude, locs[locs.length - 1].longitude, driver, 'orange');
            }
        }

        // Useful for debugging
        function MapDriverWithLine_UsePins(driver) {
            if (!dictDrivers[driver]) {
                var locs = [];
                //alert(""arguments.length: "" + arguments.length);
                for (i = 1; i < arguments.length; i++) {
                    var pieces = arguments[i].split(',');
                    var loc = new Microsoft.Maps.Location(pieces[0], pieces[1]);
                    // locs.push(loc);
                    var pin = new Microsoft.Maps.Pushpin(loc, {
                        title: i + '',
                        text: i + ''
                    });
                    map.entities.push(pin);
                }

/*
                var line = new Microsoft.Maps.Polyline(locs, {
                    strokeColor: 'red',
                    generalizable: false,
                    strokeThickness: 3
                });
                dictLines[driver] = line;
                map.entities.push(line);
*/
                
                MapDriver(locs[locs.length - 1].latitude, locs[locs.length - 1].longitude, driver, 'orange');
            }
        }


        // Uses the arguments array instead of named parameters.
        // MapDriverWithLine('DriverWithLine','-34.91226228,139.30101733','-34.91226228,139.30101733','-34.91188356,139.30131494','-34.91193055,139.30110654','-34.91192064,139.30106083','-34.91191953,139.3010498','-34.9119069,139.30106096','-34.9123336,139.30085949',);
        function MapDriverWithLine_V1(driver) {
            if (!dictDrivers[driver]) {
                for (j = 1; j < arguments.length; j += 10) {
                    var locs = [];
                    for (i = j; i < (j + 10); i++) {
                        var pieces = arguments[i].split(',');
                        var loc = new Microsoft.Maps.Location(pieces[0], pieces[1]);
                        locs.push(loc);
                    }

                    var line = new Microsoft.Maps.Polyline(locs, {
                        strokeColor: 'red',
                        generalizable: false,
                        strokeThickness: 3
                    });
                }

                dictLines[driver] = line;
                map.entities.push(line);
                
                MapDriver(locs[locs.length - 1].latitude, locs[locs.length - 1].longitude, driver, 'orange');
            }
        }

        function MapDriverInfobox(latitude, longitude, title, content) {
            if (!dictDriversInfoboxes[title]) {
                var loc = new Microsoft.Maps.Location(latitude, longitude);
                var infobox = new Microsoft.Maps.Infobox(loc,
                    {
                        htmlContent: fillInfoboxTemplate(title, content),
                        offset: new Microsoft.Maps.Point(12, 0)
                    });
                dictDriversInfoboxes[title] = infobox;
                infobox.setMap(map);
            }
        }


        function RemoveDriver(driver) {
            delete dictDrivers[driver];
            for (var i = 0; i < map.entities.getLength(); i++) {
                var obj = map.entities.get(i);
                if (obj instanceof Microsoft.Maps.Pushpin) {
                    // alert(""pin: "" + obj.getTitle());
                    if (obj.getTitle() === driver) {
                        // alert(""Removing pin: "" + obj.getTitle());
                        map.entities.removeAt(i);
                        break;
                    }
                }
            }

            RemoveLine(driver);
            RemoveDriverInfobox(driver);
        }

        function RemoveDriverInfobox_V1(driver) {
            if (dictDriversInfoboxes[driver]) {
                dictDriversInfoboxes[driver].setOptions({ visible: false });
                delete dictDriversInfoboxes[driver];
            }            
        }

        function RemoveDriverInfobox(driver) {
            if (dictDriversInfoboxes[driver]) {
                for (var i = 0; i < map.entities.getLength(); i++) {
                    var obj = map.entities.get(i);
                    if (obj instanceof Microsoft.Maps.Infobox) {
                        if (obj.getTitle() == dictDriversInfoboxes[driver].getTitle()) {
                            map.entities.removeAt(i);
                            break;
                        }
                    }
                }

                dictDriversInfoboxes[driver].setOptions({ visible: false });
                delete dictDriversInfoboxes[driver];
            }            
        }

        function RemoveLine(driver) {
            if (dictLines[driver]) {
                // Delete all lines, then redraw them
                delete dictLines[driver];
                RemoveAllLines();

                for (var key in dictLines) {
                    map.entities.push(dictLines[key]);
                }
            }
        }

        function RemoveAllLines() {
            for (var i = 0; i < map.entities.getLength(); i++) {
                var obj = map.entities.get(i);
                if (obj instanceof Microsoft.Maps.Polyline) {
                    map.entities.removeAt(i);
                    i--;
                }
            }
        }

        function RemoveAllDrivers() {
            for (var key in dictDrivers) {
                RemoveDriver(key);
            }
        }

        //
        // Trips
        //

        function MapPUTrips() {
            for (i = 0; i < arguments.length;) {
                var latitude = arguments[i];
                var longitude = arguments[i+1]
                var tripId = arguments[i+2]
                var title = arguments[i+3]
                var description = arguments[i + 4]
                // alert('latitude: ' + latitude + ', longitude: ' + longitude + ', tripId: ' + tripId + ', title: ' + title + ', description: ' + description);

                MapPUTrip(latitude, longitude, tripId, title);
                MapPUTripInfobox(latitude, longitude, tripId, description);
                i += 5;
            }
        }

        function MapPUTripsWithoutInfoBox() {
            for (i = 0; i < arguments.length;) {
                var latitude = arguments[i];
                var longitude = arguments[i+1]
                var tripId = arguments[i+2]
                var title = arguments[i+3]
                var description = arguments[i + 4]
                // alert('latitude: ' + latitude + ', longitude: ' + longitude + ', tripId: ' + tripId + ', title: ' + title + ', description: ' + description);

                MapPUTrip(latitude, longitude, tripId, title);
                // MapPUTripInfobox(latitude, longitude, tripId, description);
                i += 5;
            }
        }

        function MapPUTrip(latitude, longitude, tripId, title) {
            // if (!dictTrips[title]) {
            // if (!dictTrips[tripId]) {
            if (!dictPUTrips[tripId]) {
                var loc = new Microsoft.Maps.Location(latitude, longitude);
                // icon: '<svg xmlns:svg=""http://www.w3.org/2000/svg"" xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" width=""24"" height=""24""><image x=""0"" y=""0"" height=""24"" width=""24"" xlink:href=""data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAADAAAAAwCAYAAABXAvmHAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAATYSURBVGhD7ZptbBRFGMdn5kysJqTSfsA7wAqUWhFtUWpshZQoYExbBUH9hjGxxohvCZVi9BR8wxqJiagxlsSEBAyKhcZWY4ofGpEaTY0GTMgV6kukZ41brJQECN1x//BU9jbX3ZnZuegHf0nTfZ7bmZ3/zuy/z+yVS+eid5kFjgzKJB2yZ15yG3ftlRSd594VnL34tOiikJXP5lk6jEVsARj4sSxLbnnLvYFS7OPPcgc/QdNtnI4YW7dW9E9PsmxcIbEEYPCvbnXre7+UUzJHKalIxRzG6m/mJ559UvTMSHGH0toYCXBG2JT27e6y7w7K0uBS0QVLq/pa7jSvET2lJewEpZXRFoDBv9nu1m/d5ia9Yyt4A2ePPiCyjzSLXl0R2gI2tbmNUYOfdQVjty6+sN5B9z7JssMU5AEiWtYKZ8MTooNSSmgJ+HVIlrak3bvyLZuiIsZW3s5H6+v46NTL+PA9K8Q++ugcH+x1lx7/U07rPSCL93wqi0+dog98YDm99oLo0HkmEhtbRRMdh4IH9uXX3Vu275IXUyqHu5v4aOtjia6G5WL/NZV8kNL/gNzCanGwfBYfdkZk2aHDzJOcyw+HGRs7yWZcXcGdkql8jNKhCPodCawSbkNhDg3LOMPgq+bzXyg1KThnU2vio+ASmwDXwLUojERpBnD3N7a5S/q+oQSBZYM7/0o6sXNeJR+idCSlJfxk7UI+8IcjZx/5iRWdPUsfeDjHzxlFqmYBz6rMgvIM5ANrHnd+7hwe8njmB23QFn1QyohYAvDAqiybyUBb9EGhEUoC3nnPbQyWB8lpjMFtKDQGfaAvP7gWrklhKMYz0LCUs6BVmoA+0JcpsZbQf4H/BfzbGAtAbdP5ibuIQmNQYnz+hXlFqyTgoftFl38zAlCY/fa7LKPQGNRHPwaMGNfCNSkMJdYSQmH2/SHp1Z5moC36oNCIWALe3yOL294Ybxw4KgNOHg0Gj7aoTCllhFIthJokdTlnB76WKdQqflBVDv4sF9RU8wHUOJQOBYLXPz9+X0e3zKmDALaam9OJ/uur+AClQlGeAWzAsYelMIfuHsmeaxtfpbKccA7ORZt84Bq4FoWRKO8HMAunT7MrP+zMX1JjJkb/kmVehVlxbIgVV87NrZHgNvu/cmt37Havw7IJ3vkJnnpcjCyqFd9SGIn2lrIlPd685e1w20NtEywPoraUYN3D2JEl2ilUQvsh9nZWGazTMDDQbTtkzk/U4NEn+qZQGW0Bi2t55qpy8+JrMtAn+qZQGW0BeJOGt2pRs6AD+kKfJm/pjP4OhDmSCbrO48dIAO4UXgkGywtTli/hY6bvSI0EALy7qbuRO3ghZQrabk4LZ/WdanVPPowFgNV38L66GvNZQFv0QaERsQRg2lc28MzM6ZTQAA8u2qaS5m+mQSwBoGo+z3p/dc9QqEzZTH4GbS+9hGm39RNbgFd0ZR5co38X0QZtKTQmtgBwUw3v03Ek+k6gn8JYWBGg40g4B19omNpmECsCgKoj2XAeP9YEqDiSLefxY00AiHIkW87jx6qAKEey5Tx+rAoAkzmSTefxY11APkey7Tx+rAsAQUey7Tx+CiLA70iFcB4/BREAJhypEM7jx+hfDVTZ3Xn+W5Y49X4UBZsBAEcqhPNcgLG/AWTJ9kpEnPH3AAAAAElFTkSuQmCC""/></svg>',
                var pin = new Microsoft.Maps.Pushpin(loc,
                    {
                        icon: '<svg xmlns:svg=""http://www.w3.org/2000/svg"" xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" width=""24"" height=""24""><image x=""0"" y=""0"" height=""24"" width=""24"" xlink:href=""data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAA8AAAAYCAYAAAAlBadpAAAACXBIWXMAAA7EAAAOxAGVKw4bAAAGgWlUWHRYTUw6Y29tLmFkb2JlLnhtcAAAAAAAPD94cGFja2V0IGJlZ2luPSLvu78iIGlkPSJXNU0wTXBDZWhpSHpyZVN6TlRjemtjOWQiPz4gPHg6eG1wbWV0YSB4bWxuczp4PSJhZG9iZTpuczptZXRhLyIgeDp4bXB0az0iQWRvYmUgWE1QIENvcmUgNi4wLWMwMDYgNzkuMTY0NzUzLCAyMDIxLzAyLzE1LTExOjUyOjEzICAgICAgICAiPiA8cmRmOlJERiB4bWxuczpyZGY9Imh0dHA6Ly93d3cudzMub3JnLzE5OTkvMDIvMjItcmRmLXN5bnRheC1ucyMiPiA8cmRmOkRlc2NyaXB0aW9uIHJkZjphYm91dD0iIiB4bWxuczp4bXA9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC8iIHhtbG5zOnhtcE1NPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvbW0vIiB4bWxuczpzdEV2dD0iaHR0cDovL25zLmFkb2JlLmNvbS94YXAvMS4wL3NUeXBlL1Jlc291cmNlRXZlbnQjIiB4bWxuczpwaG90b3Nob3A9Imh0dHA6Ly9ucy5hZG9iZS5jb20vcGhvdG9zaG9wLzEuMC8iIHhtbG5zOmRjPSJodHRwOi8vcHVybC5vcmcvZGMvZWxlbWVudHMvMS4xLyIgeG1wOkNyZWF0b3JUb29sPSJBZG9iZSBQaG90b3Nob3AgMjIuMyAoV2luZG93cykiIHhtcDpDcmVhdGVEYXRlPSIyMDIxLTA0LTEyVDExOjI5OjEzLTA3OjAwIiB4bXA6TWV0YWRhdGFEYXRlPSIyMDIxLTA0LTEyVDExOjI5OjEzLTA3OjAwIiB4bXA6TW9kaWZ5RGF0ZT0iMjAyMS0wNC0xMlQxMToyOToxMy0wNzowMCIgeG1wTU06SW5zdGFuY2VJRD0ieG1wLmlpZDo0Yzg5YzIwYy02YTE5LWQzNDEtODA1MS1hNjg1ZmFiYTAxNmEiIHhtcE1NOkRvY3VtZW50SUQ9ImFkb2JlOmRvY2lkOnBob3Rvc2hvcDoyYmQ1NzBmMS1iZTY3LWYxNDctODI1NC02ZGZmZWI4YWZmNmUiIHhtcE1NOk9yaWdpbmFsRG9jdW1lbnRJRD0ieG1wLmRpZDoxNzRjYTJhNy04NWE5LWI2NGMtYmE1Yi0xYjI0NzNiMTBiOWYiIHBob3Rvc2hvcDpDb2xvck1vZGU9IjMiIHBob3Rvc2hvcDpJQ0NQcm9maWxlPSJzUkdCIElFQzYxOTY2LTIuMSIgZGM6Zm9ybWF0PSJpbWFnZS9wbmciPiA8eG1wTU06SGlzdG9yeT4gPHJkZjpTZXE+IDxyZGY6bGkgc3RFdnQ6YWN0aW9uPSJjcmVhdGVkIiBzdEV2dDppbnN0YW5jZUlEPSJ4bXAuaWlkOjE3NGNhMmE3LTg1YTktYjY0Yy1iYTViLTFiMjQ3M2IxMGI5ZiIgc3RFdnQ6d2hlbj0iMjAyMS0wNC0xMlQxMToyOToxMy0wNzowMCIgc3RFdnQ6c29mdHdhcmVBZ2VudD0iQWRvYmUgUGhvdG9zaG9wIDIyLjMgKFdpbmRvd3MpIi8+IDxyZGY6bGkgc3RFdnQ6YWN0aW9uPSJzYXZlZCIgc3RFdnQ6aW5zdGFuY2VJRD0ieG1wLmlpZDo0Yzg5YzIwYy02YTE5LWQzNDEtODA1MS1hNjg1ZmFiYTAxNmEiIHN0RXZ0OndoZW49IjIwMjEtMDQtMTJUMTE6Mjk6MTMtMDc6MDAiIHN0RXZ0OnNvZnR3YXJlQWdlbnQ9IkFkb2JlIFBob3Rvc2hvcCAyMi4zIChXaW5kb3dzKSIgc3RFdnQ6Y2hhbmdlZD0iLyIvPiA8L3JkZjpTZXE+IDwveG1wTU06SGlzdG9yeT4gPHBob3Rvc2hvcDpEb2N1bWVudEFuY2VzdG9ycz4gPHJkZjpCYWc+IDxyZGY6bGk+eG1wLmRpZDo0NTYxOTc4Zi1mNzZkLTk3NGEtYTRmNi1hNDE1Y2FkZDJlNDk8L3JkZjpsaT4gPC9yZGY6QmFnPiA8L3Bob3Rvc2hvcDpEb2N1bWVudEFuY2VzdG9ycz4gPC9yZGY6RGVzY3JpcHRpb24+IDwvcmRmOlJERj4gPC94OnhtcG1ldGE+IDw/eHBhY2tldCBlbmQ9InIiPz6qxDCXAAADjUlEQVQ4jYWT20+cZRDGf/O93y7HLkcJrYUipYEAIlpjbSJJU7PQUCOJSVMxtKLWaOTCW7xT/4CqiZrYBE+kCTeGg1Kt0bZAoU1qWhAQGlqlEGB32RRYzodvxwtcDhXrJM/NvDPz5J3nGQkO2cTFQt+AkpwE/YP6wuAQr33yhXrHJpRHd8vqu2/J5dwc6p8skubJIOTnCvMLQHDIRhdt+jpNVtUJaQT0v3DqpDT3d5lsXbQJDtmwNG7jGzBphXni21q4PxMt9cpsdsb2AQV54vcPmrSlcRuWJwynT0pr5DHKhTbUmY45n+szVdf7sxOuzxvqTHuUa3PAqy/LxeUJAy3nzUuRZEoyTker3aLqrtGwq1anXR9o2FWr6n7naqvdnJKME6ltOW9OmNwcqb3SqU8AfPmRuVZeaTcypXuYI4YwFgtEs0J8ZpHpzkwk+bsfNAMgN0eWrEsdWgiwb684FRVWD2vqYQ2DoAAIyhqGNfVUVFg9+/aKA3CpQx+3ZkLEAhTlsxqTToB5jdlojISgzGtMTDqBonxWAWZCxFsJHhYAegdwLQdIJU4WUWRbsyLEy+KSn0f6BnEBJHiYs46WSB/A8KiaxsZwMbaEsHE2BiiCjYOR2aamcPFfI2oAjpZIr3WwWJpts05QU+scvvaTU0qSjJNCCBerpDJDkoxfveCU1bznHAawDRwslu/RoMF7RK5HJIh2ow11pm3e7/p0q84x7k2dvUfkhgYN9LQbzp21yh604v5MtGwHhwF67qxV3tNuoKfNMHvPyLHnpe9hvo7gxWPSOzNsTE+bgT9vGuZHDTd+MU/Fx/1/c3O9VbriM9z5zWCpgs8PTx/i5tvVVj0PiTNV0lTynPw84fsn0d1muHXFcK/bcOuyyUrw7MwYG4v6b9sHVG0WxmyWJmysqCiIjob5RSgqYviNKuurnVhfr5S6tDSGgncgNAvTMyBj/esiq0JKCoyMcOCQ17k9Hdp0WVIidP1octJSueufBMtaz1uBAAQCMDkJA4OwJ52h6lesb7f/1fo671m56/EI2Y8JWfvWIQPXzUaRKiQnwdQUGc94nZHZOdgVj3ZeMBlZOTK2GGLbxVieXRBBggfCYcgrZPTMqfXNv3na+qaggDHfqHJ/WpneAjsQ2L4YVVhZhuNe+fjir5RXV8qHVqKQkQGy/daQP7oMD4YquN1Y96cp3J3G73FxguP8W4G/AViSqmf+KcDFAAAAAElFTkSuQmCC""/></svg>',
                        title: title,
                        color: 'red',
                        anchor: new Microsoft.Maps.Point(15, 24)
                    });
                // anchor: new Microsoft.Maps.Point(24, 48)
                // dictTrips[title] = pin;
                // dictTrips[tripId] = pin;
                dictPUTrips[tripId] = pin;
                map.entities.push(pin);
                // map.setView({ center: loc, zoom: 12 });
            }
        }

        function MapPUTripWithStopNumber(latitude, longitude, tripId, title, stopNumber) {
            // if (!dictTrips[title]) {
            // if (!dictTrips[tripId]) {
            if (!dictPUTrips[tripId]) {
                var loc = new Microsoft.Maps.Location(latitude, longitude);
                // icon: '<svg xmlns:svg=""http://www.w3.org/2000/svg"" xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" width=""24"" height=""24""><image x=""0"" y=""0"" height=""24"" width=""24"" xlink:href=""data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAADAAAAAwCAYAAABXAvmHAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAATYSURBVGhD7ZptbBRFGMdn5kysJqTSfsA7wAqUWhFtUWpshZQoYExbBUH9hjGxxohvCZVi9BR8wxqJiagxlsSEBAyKhcZWY4ofGpEaTY0GTMgV6kukZ41brJQECN1x//BU9jbX3ZnZuegHf0nTfZ7bmZ3/zuy/z+yVS+eid5kFjgzKJB2yZ15yG3ftlRSd594VnL34tOiikJXP5lk6jEVsARj4sSxLbnnLvYFS7OPPcgc/QdNtnI4YW7dW9E9PsmxcIbEEYPCvbnXre7+UUzJHKalIxRzG6m/mJ559UvTMSHGH0toYCXBG2JT27e6y7w7K0uBS0QVLq/pa7jSvET2lJewEpZXRFoDBv9nu1m/d5ia9Yyt4A2ePPiCyjzSLXl0R2gI2tbmNUYOfdQVjty6+sN5B9z7JssMU5AEiWtYKZ8MTooNSSmgJ+HVIlrak3bvyLZuiIsZW3s5H6+v46NTL+PA9K8Q++ugcH+x1lx7/U07rPSCL93wqi0+dog98YDm99oLo0HkmEhtbRRMdh4IH9uXX3Vu275IXUyqHu5v4aOtjia6G5WL/NZV8kNL/gNzCanGwfBYfdkZk2aHDzJOcyw+HGRs7yWZcXcGdkql8jNKhCPodCawSbkNhDg3LOMPgq+bzXyg1KThnU2vio+ASmwDXwLUojERpBnD3N7a5S/q+oQSBZYM7/0o6sXNeJR+idCSlJfxk7UI+8IcjZx/5iRWdPUsfeDjHzxlFqmYBz6rMgvIM5ANrHnd+7hwe8njmB23QFn1QyohYAvDAqiybyUBb9EGhEUoC3nnPbQyWB8lpjMFtKDQGfaAvP7gWrklhKMYz0LCUs6BVmoA+0JcpsZbQf4H/BfzbGAtAbdP5ibuIQmNQYnz+hXlFqyTgoftFl38zAlCY/fa7LKPQGNRHPwaMGNfCNSkMJdYSQmH2/SHp1Z5moC36oNCIWALe3yOL294Ybxw4KgNOHg0Gj7aoTCllhFIthJokdTlnB76WKdQqflBVDv4sF9RU8wHUOJQOBYLXPz9+X0e3zKmDALaam9OJ/uur+AClQlGeAWzAsYelMIfuHsmeaxtfpbKccA7ORZt84Bq4FoWRKO8HMAunT7MrP+zMX1JjJkb/kmVehVlxbIgVV87NrZHgNvu/cmt37Havw7IJ3vkJnnpcjCyqFd9SGIn2lrIlPd685e1w20NtEywPoraUYN3D2JEl2ilUQvsh9nZWGazTMDDQbTtkzk/U4NEn+qZQGW0Bi2t55qpy8+JrMtAn+qZQGW0BeJOGt2pRs6AD+kKfJm/pjP4OhDmSCbrO48dIAO4UXgkGywtTli/hY6bvSI0EALy7qbuRO3ghZQrabk4LZ/WdanVPPowFgNV38L66GvNZQFv0QaERsQRg2lc28MzM6ZTQAA8u2qaS5m+mQSwBoGo+z3p/dc9QqEzZTH4GbS+9hGm39RNbgFd0ZR5co38X0QZtKTQmtgBwUw3v03Ek+k6gn8JYWBGg40g4B19omNpmECsCgKoj2XAeP9YEqDiSLefxY00AiHIkW87jx6qAKEey5Tx+rAoAkzmSTefxY11APkey7Tx+rAsAQUey7Tx+CiLA70iFcB4/BREAJhypEM7jx+hfDVTZ3Xn+W5Y49X4UBZsBAEcqhPNcgLG/AWTJ9kpEnPH3AAAAAElFTkSuQmCC""/></svg>',
                var pin = new Microsoft.Maps.Pushpin(loc,
                    {
                        //icon: '<svg xmlns:svg=""http://www.w3.org/2000/svg"" xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" width=""24"" height=""24""><image x=""0"" y=""0"" height=""24"" width=""24"" xlink:href=""data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAA8AAAAYCAYAAAAlBadpAAAACXBIWXMAAA7EAAAOxAGVKw4bAAAGgWlUWHRYTUw6Y29tLmFkb2JlLnhtcAAAAAAAPD94cGFja2V0IGJlZ2luPSLvu78iIGlkPSJXNU0wTXBDZWhpSHpyZVN6TlRjemtjOWQiPz4gPHg6eG1wbWV0YSB4bWxuczp4PSJhZG9iZTpuczptZXRhLyIgeDp4bXB0az0iQWRvYmUgWE1QIENvcmUgNi4wLWMwMDYgNzkuMTY0NzUzLCAyMDIxLzAyLzE1LTExOjUyOjEzICAgICAgICAiPiA8cmRmOlJERiB4bWxuczpyZGY9Imh0dHA6Ly93d3cudzMub3JnLzE5OTkvMDIvMjItcmRmLXN5bnRheC1ucyMiPiA8cmRmOkRlc2NyaXB0aW9uIHJkZjphYm91dD0iIiB4bWxuczp4bXA9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC8iIHhtbG5zOnhtcE1NPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvbW0vIiB4bWxuczpzdEV2dD0iaHR0cDovL25zLmFkb2JlLmNvbS94YXAvMS4wL3NUeXBlL1Jlc291cmNlRXZlbnQjIiB4bWxuczpwaG90b3Nob3A9Imh0dHA6Ly9ucy5hZG9iZS5jb20vcGhvdG9zaG9wLzEuMC8iIHhtbG5zOmRjPSJodHRwOi8vcHVybC5vcmcvZGMvZWxlbWVudHMvMS4xLyIgeG1wOkNyZWF0b3JUb29sPSJBZG9iZSBQaG90b3Nob3AgMjIuMyAoV2luZG93cykiIHhtcDpDcmVhdGVEYXRlPSIyMDIxLTA0LTEyVDExOjI5OjEzLTA3OjAwIiB4bXA6TWV0YWRhdGFEYXRlPSIyMDIxLTA0LTEyVDExOjI5OjEzLTA3OjAwIiB4bXA6TW9kaWZ5RGF0ZT0iMjAyMS0wNC0xMlQxMToyOToxMy0wNzowMCIgeG1wTU06SW5zdGFuY2VJRD0ieG1wLmlpZDo0Yzg5YzIwYy02YTE5LWQzNDEtODA1MS1hNjg1ZmFiYTAxNmEiIHhtcE1NOkRvY3VtZW50SUQ9ImFkb2JlOmRvY2lkOnBob3Rvc2hvcDoyYmQ1NzBmMS1iZTY3LWYxNDctODI1NC02ZGZmZWI4YWZmNmUiIHhtcE1NOk9yaWdpbmFsRG9jdW1lbnRJRD0ieG1wLmRpZDoxNzRjYTJhNy04NWE5LWI2NGMtYmE1Yi0xYjI0NzNiMTBiOWYiIHBob3Rvc2hvcDpDb2xvck1vZGU9IjMiIHBob3Rvc2hvcDpJQ0NQcm9maWxlPSJzUkdCIElFQzYxOTY2LTIuMSIgZGM6Zm9ybWF0PSJpbWFnZS9wbmciPiA8eG1wTU06SGlzdG9yeT4gPHJkZjpTZXE+IDxyZGY6bGkgc3RFdnQ6YWN0aW9uPSJjcmVhdGVkIiBzdEV2dDppbnN0YW5jZUlEPSJ4bXAuaWlkOjE3NGNhMmE3LTg1YTktYjY0Yy1iYTViLTFiMjQ3M2IxMGI5ZiIgc3RFdnQ6d2hlbj0iMjAyMS0wNC0xMlQxMToyOToxMy0wNzowMCIgc3RFdnQ6c29mdHdhcmVBZ2VudD0iQWRvYmUgUGhvdG9zaG9wIDIyLjMgKFdpbmRvd3MpIi8+IDxyZGY6bGkgc3RFdnQ6YWN0aW9uPSJzYXZlZCIgc3RFdnQ6aW5zdGFuY2VJRD0ieG1wLmlpZDo0Yzg5YzIwYy02YTE5LWQzNDEtODA1MS1hNjg1ZmFiYTAxNmEiIHN0RXZ0OndoZW49IjIwMjEtMDQtMTJUMTE6Mjk6MTMtMDc6MDAiIHN0RXZ0OnNvZnR3YXJlQWdlbnQ9IkFkb2JlIFBob3Rvc2hvcCAyMi4zIChXaW5kb3dzKSIgc3RFdnQ6Y2hhbmdlZD0iLyIvPiA8L3JkZjpTZXE+IDwveG1wTU06SGlzdG9yeT4gPHBob3Rvc2hvcDpEb2N1bWVudEFuY2VzdG9ycz4gPHJkZjpCYWc+IDxyZGY6bGk+eG1wLmRpZDo0NTYxOTc4Zi1mNzZkLTk3NGEtYTRmNi1hNDE1Y2FkZDJlNDk8L3JkZjpsaT4gPC9yZGY6QmFnPiA8L3Bob3Rvc2hvcDpEb2N1bWVudEFuY2VzdG9ycz4gPC9yZGY6RGVzY3JpcHRpb24+IDwvcmRmOlJERj4gPC94OnhtcG1ldGE+IDw/eHBhY2tldCBlbmQ9InIiPz6qxDCXAAADjUlEQVQ4jYWT20+cZRDGf/O93y7HLkcJrYUipYEAIlpjbSJJU7PQUCOJSVMxtKLWaOTCW7xT/4CqiZrYBE+kCTeGg1Kt0bZAoU1qWhAQGlqlEGB32RRYzodvxwtcDhXrJM/NvDPz5J3nGQkO2cTFQt+AkpwE/YP6wuAQr33yhXrHJpRHd8vqu2/J5dwc6p8skubJIOTnCvMLQHDIRhdt+jpNVtUJaQT0v3DqpDT3d5lsXbQJDtmwNG7jGzBphXni21q4PxMt9cpsdsb2AQV54vcPmrSlcRuWJwynT0pr5DHKhTbUmY45n+szVdf7sxOuzxvqTHuUa3PAqy/LxeUJAy3nzUuRZEoyTker3aLqrtGwq1anXR9o2FWr6n7naqvdnJKME6ltOW9OmNwcqb3SqU8AfPmRuVZeaTcypXuYI4YwFgtEs0J8ZpHpzkwk+bsfNAMgN0eWrEsdWgiwb684FRVWD2vqYQ2DoAAIyhqGNfVUVFg9+/aKA3CpQx+3ZkLEAhTlsxqTToB5jdlojISgzGtMTDqBonxWAWZCxFsJHhYAegdwLQdIJU4WUWRbsyLEy+KSn0f6BnEBJHiYs46WSB/A8KiaxsZwMbaEsHE2BiiCjYOR2aamcPFfI2oAjpZIr3WwWJpts05QU+scvvaTU0qSjJNCCBerpDJDkoxfveCU1bznHAawDRwslu/RoMF7RK5HJIh2ow11pm3e7/p0q84x7k2dvUfkhgYN9LQbzp21yh604v5MtGwHhwF67qxV3tNuoKfNMHvPyLHnpe9hvo7gxWPSOzNsTE+bgT9vGuZHDTd+MU/Fx/1/c3O9VbriM9z5zWCpgs8PTx/i5tvVVj0PiTNV0lTynPw84fsn0d1muHXFcK/bcOuyyUrw7MwYG4v6b9sHVG0WxmyWJmysqCiIjob5RSgqYviNKuurnVhfr5S6tDSGgncgNAvTMyBj/esiq0JKCoyMcOCQ17k9Hdp0WVIidP1octJSueufBMtaz1uBAAQCMDkJA4OwJ52h6lesb7f/1fo671m56/EI2Y8JWfvWIQPXzUaRKiQnwdQUGc94nZHZOdgVj3ZeMBlZOTK2GGLbxVieXRBBggfCYcgrZPTMqfXNv3na+qaggDHfqHJ/WpneAjsQ2L4YVVhZhuNe+fjir5RXV8qHVqKQkQGy/daQP7oMD4YquN1Y96cp3J3G73FxguP8W4G/AViSqmf+KcDFAAAAAElFTkSuQmCC""/></svg>',
                        title: title,
                        color: 'green',
                        anchor: new Microsoft.Maps.Point(15, 24),
                        text: stopNumber,
                    });
                // anchor: new Microsoft.Maps.Point(24, 48)
                // dictTrips[title] = pin;
                // dictTrips[tripId] = pin;
                dictPUTrips[tripId] = pin;
                map.entities.push(pin);
                // map.setView({ center: loc, zoom: 12 });
            }
        }

        function MapDelTrips() {
            for (i = 0; i < arguments.length;) {
                var latitude = arguments[i];
                var longitude = arguments[i + 1]
                var tripId = arguments[i + 2]
                var title = arguments[i + 3]
                var description = arguments[i + 4]
                // alert('latitude: ' + latitude + ', longitude: ' + longitude + ', tripId: ' + tripId + ', title: ' + title + ', description: ' + description);

                MapDelTrip(latitude, longitude, tripId, title);
                MapDelTripInfobox(latitude, longitude, tripId, description);
                i += 5;
            }
        }

        function MapDelTripsWithoutInfoBox() {
            for (i = 0; i < arguments.length;) {
                var latitude = arguments[i];
                var longitude = arguments[i + 1]
                var tripId = arguments[i + 2]
                var title = arguments[i + 3]
                var description = arguments[i + 4]
                // alert('latitude: ' + latitude + ', longitude: ' + longitude + ', tripId: ' + tripId + ', title: ' + title + ', description: ' + description);

                MapDelTrip(latitude, longitude, tripId, title);
                // MapDelTripInfobox(latitude, longitude, tripId, description);
                i += 5;
            }
        }

        function MapDelTrip(latitude, longitude, tripId, title) {
            // if (!dictTrips[title]) {
            // if (!dictTrips[tripId]) {
            if (!dictDelTrips[tripId]) {
                var loc = new Microsoft.Maps.Location(latitude, longitude);
                // icon: '<svg xmlns:svg=""http://www.w3.org/2000/svg"" xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" width=""24"" height=""24""><image x=""0"" y=""0"" height=""24"" width=""24"" xlink:href=""data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAADAAAAAwCAYAAABXAvmHAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAASMSURBVGhD7ZpNaFRXFMfvmzczmXw4fjRqmqBVURw1belilBq1CylFSiuKKIqgsSDoQhdS2lIXXRhoKC7aRQqFMhZLqiDFIK0LqW3pqplNKSIjCH7AhKAx32PjTDKv9/88Sd+8zMy7X0O76A9C3rnz7rn3zL33/855iRV3ft7EDDB1pidJl6zQ+1PKGRwm6zlWyxIWObSzk0wWO38yTZdaaAeAiRczD5Mz6TsnqYk5j0fpqhRr6SK6YsxOru8JJVamdQPRCgCTL1z59ZzzZLyN5aaoVZDGGLNeiGejx985Xffx4Qy1SqMUQD51vTX/2eUvnJGJhH+ryIKtZS1ekIm+f+BUtHPXADULY9d9cnQZXQvxfPKXuop3B15l4zlq1WDyL+aM5ZqLmQcJ1hBL26+tm6BPhJBegcmNR1J88klWmKaWMmB7ePY7cFdqKk9WGSJhFlrblmm6fWEftQgRot9CPOv6NuGMTJafvB1i1splWXtzIm2/vvHignvftXt/7G3tF/EZ7sG98+A+sSUxBrUIIbwCcwf24aM2aioBE4vse+NskKqY8jOL8ApAKl21KYOr8YKD4h4oj3+LzYIxMBaZgQgdYnxr09f7u9joJLUQ2DYrlmajJ3Yfi517709qDSS845Uhlp++Wbyb7eCHOM4chz7hYCuN5pL8zKTDbyUDVUnqDPix2prd5VbRcfRBX/igJiW0Agi1LBnQeZKiL3yQqYRQAIXvf0vNSw9iUcbiDcpP0DngA748YCyMSWZVlFcAB7fxxvluMpWBD/hSRWsL/Rf4P4B/G+UAkNs8ffvDuRpAldybZz6oVD+IIBRAZO/2znlPTp6YOUNjwk/Miow/TfhrCYyFMcmsitYWKg4Ot+IpTaY06AsfZCqhFQASMiRmshkkmEvqskNl8ytRhHIh5CQzv/zBigNP5qfSY7l48faD/exZ4aab4wiAgAtf/9jLJ1+aBwFeS4S3buqp/+ajPmqpivAKoABHDUtmCTjQ+a+ufS6ynXAP7q1UimIMjEVmIFIVWW7LidRMf6biJJHLI7exmhemG374tIeaXaA2OLDY8+62mSnSJ6Wg6Gn8/UuhAwykS8qJ1QdvOfcHyaoAz2386UFgScmxVrUwVG9kCiF9iEPLF1/FPq0KJJYH6f0Jmjx8ur4lkQ7A7mjvsxoCAlAAPuGbTGGkA0AOj7dqgasgA/cFnyq1hdJzoJoiqSCrPF6UAggqzGXRqeyUAgCoablcZvBCShm8zNrwUkZGNv0oBwDCuzZ3W4uayJIHfeGDTCW0AnCL8jUvXvXXtEJANnnfyJ7tWnW1VgAgtKY1bTXVS72QBVZ93QT62ttelu7rRTuA+t6zffyblP4W0Qd9yVRGOwAQfrejW0aRkGbwb74kV1LFSABSisTvwR80VGXTj5EAgKgimVAeL8YCEFIkQ8rjxVgAIEiRTCmPF6MBBCmSKeXxYjQAUEmRTCqPF+MBlFUkw8rjxXgAwK9IppXHS00CKFGkGiiPl5oEAGYVqRbK40XpXw1EwWsY/NbJ94Oo2QoAKFItlOcfGPsbwh7tofehUHgAAAAASUVORK5CYII=""/></svg>',
                var pin = new Microsoft.Maps.Pushpin(loc,
                    {
                        icon: '<svg xmlns:svg=""http://www.w3.org/2000/svg"" xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" width=""24"" height=""24""><image x=""0"" y=""0"" height=""24"" width=""24"" xlink:href=""data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAA8AAAAYCAYAAAAlBadpAAAACXBIWXMAAA7EAAAOxAGVKw4bAAAJjGlUWHRYTUw6Y29tLmFkb2JlLnhtcAAAAAAAPD94cGFja2V0IGJlZ2luPSLvu78iIGlkPSJXNU0wTXBDZWhpSHpyZVN6TlRjemtjOWQiPz4gPHg6eG1wbWV0YSB4bWxuczp4PSJhZG9iZTpuczptZXRhLyIgeDp4bXB0az0iQWRvYmUgWE1QIENvcmUgNi4wLWMwMDYgNzkuMTY0NzUzLCAyMDIxLzAyLzE1LTExOjUyOjEzICAgICAgICAiPiA8cmRmOlJERiB4bWxuczpyZGY9Imh0dHA6Ly93d3cudzMub3JnLzE5OTkvMDIvMjItcmRmLXN5bnRheC1ucyMiPiA8cmRmOkRlc2NyaXB0aW9uIHJkZjphYm91dD0iIiB4bWxuczp4bXA9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC8iIHhtbG5zOmRjPSJodHRwOi8vcHVybC5vcmcvZGMvZWxlbWVudHMvMS4xLyIgeG1sbnM6eG1wTU09Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC9tbS8iIHhtbG5zOnN0RXZ0PSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvc1R5cGUvUmVzb3VyY2VFdmVudCMiIHhtbG5zOnN0UmVmPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvc1R5cGUvUmVzb3VyY2VSZWYjIiB4bWxuczpwaG90b3Nob3A9Imh0dHA6Ly9ucy5hZG9iZS5jb20vcGhvdG9zaG9wLzEuMC8iIHhtcDpDcmVhdG9yVG9vbD0iQWRvYmUgUGhvdG9zaG9wIDIyLjMgKFdpbmRvd3MpIiB4bXA6Q3JlYXRlRGF0ZT0iMjAyMS0wNC0xMlQxMTozMDo0NC0wNzowMCIgeG1wOk1ldGFkYXRhRGF0ZT0iMjAyMS0wNC0xMlQxMTozMzoyOS0wNzowMCIgeG1wOk1vZGlmeURhdGU9IjIwMjEtMDQtMTJUMTE6MzM6MjktMDc6MDAiIGRjOmZvcm1hdD0iaW1hZ2UvcG5nIiB4bXBNTTpJbnN0YW5jZUlEPSJ4bXAuaWlkOjExMzRmNWM2LTdiNTktNGM0YS1iNGUzLWE3NGY2NTI3YjIyMiIgeG1wTU06RG9jdW1lbnRJRD0iYWRvYmU6ZG9jaWQ6cGhvdG9zaG9wOjhhMzMyY2M5LTAxMjQtMTE0OC05YmIzLTZkOGI2MTM3MThiNyIgeG1wTU06T3JpZ2luYWxEb2N1bWVudElEPSJ4bXAuZGlkOjZlOTBkZDgxLWIwNWEtZDk0My1hNDViLWM1N2RjOWI0NThjMSIgcGhvdG9zaG9wOkNvbG9yTW9kZT0iMyIgcGhvdG9zaG9wOklDQ1Byb2ZpbGU9InNSR0IgSUVDNjE5NjYtMi4xIj4gPHhtcE1NOkhpc3Rvcnk+IDxyZGY6U2VxPiA8cmRmOmxpIHN0RXZ0OmFjdGlvbj0iY3JlYXRlZCIgc3RFdnQ6aW5zdGFuY2VJRD0ieG1wLmlpZDo2ZTkwZGQ4MS1iMDVhLWQ5NDMtYTQ1Yi1jNTdkYzliNDU4YzEiIHN0RXZ0OndoZW49IjIwMjEtMDQtMTJUMTE6MzA6NDQtMDc6MDAiIHN0RXZ0OnNvZnR3YXJlQWdlbnQ9IkFkb2JlIFBob3Rvc2hvcCAyMi4zIChXaW5kb3dzKSIvPiA8cmRmOmxpIHN0RXZ0OmFjdGlvbj0ic2F2ZWQiIHN0RXZ0Omluc3RhbmNlSUQ9InhtcC5paWQ6ZjMyZmQ1NTEtN2Y3Zi03NDRjLWEzMGEtM2MxMjljMTQ3ZGVkIiBzdEV2dDp3aGVuPSIyMDIxLTA0LTEyVDExOjMzOjI5LTA3OjAwIiBzdEV2dDpzb2Z0d2FyZUFnZW50PSJBZG9iZSBQaG90b3Nob3AgMjIuMyAoV2luZG93cykiIHN0RXZ0OmNoYW5nZWQ9Ii8iLz4gPHJkZjpsaSBzdEV2dDphY3Rpb249ImNvbnZlcnRlZCIgc3RFdnQ6cGFyYW1ldGVycz0iZnJvbSBhcHBsaWNhdGlvbi92bmQuYWRvYmUucGhvdG9zaG9wIHRvIGltYWdlL3BuZyIvPiA8cmRmOmxpIHN0RXZ0OmFjdGlvbj0iZGVyaXZlZCIgc3RFdnQ6cGFyYW1ldGVycz0iY29udmVydGVkIGZyb20gYXBwbGljYXRpb24vdm5kLmFkb2JlLnBob3Rvc2hvcCB0byBpbWFnZS9wbmciLz4gPHJkZjpsaSBzdEV2dDphY3Rpb249InNhdmVkIiBzdEV2dDppbnN0YW5jZUlEPSJ4bXAuaWlkOjExMzRmNWM2LTdiNTktNGM0YS1iNGUzLWE3NGY2NTI3YjIyMiIgc3RFdnQ6d2hlbj0iMjAyMS0wNC0xMlQxMTozMzoyOS0wNzowMCIgc3RFdnQ6c29mdHdhcmVBZ2VudD0iQWRvYmUgUGhvdG9zaG9wIDIyLjMgKFdpbmRvd3MpIiBzdEV2dDpjaGFuZ2VkPSIvIi8+IDwvcmRmOlNlcT4gPC94bXBNTTpIaXN0b3J5PiA8eG1wTU06RGVyaXZlZEZyb20gc3RSZWY6aW5zdGFuY2VJRD0ieG1wLmlpZDpmMzJmZDU1MS03ZjdmLTc0NGMtYTMwYS0zYzEyOWMxNDdkZWQiIHN0UmVmOmRvY3VtZW50SUQ9InhtcC5kaWQ6NmU5MGRkODEtYjA1YS1kOTQzLWE0NWItYzU3ZGM5YjQ1OGMxIiBzdFJlZjpvcmlnaW5hbERvY3VtZW50SUQ9InhtcC5kaWQ6NmU5MGRkODEtYjA1YS1kOTQzLWE0NWItYzU3ZGM5YjQ1OGMxIi8+IDxwaG90b3Nob3A6RG9jdW1lbnRBbmNlc3RvcnM+IDxyZGY6QmFnPiA8cmRmOmxpPmFkb2JlOmRvY2lkOnBob3Rvc2hvcDo2YzNiOWJjYS1mOTc4LTk3NDEtYTU5My0zYTg0OWU2YmY2YWM8L3JkZjpsaT4gPHJkZjpsaT54bXAuZGlkOjQ1NjE5NzhmLWY3NmQtOTc0YS1hNGY2LWE0MTVjYWRkMmU0OTwvcmRmOmxpPiA8L3JkZjpCYWc+IDwvcGhvdG9zaG9wOkRvY3VtZW50QW5jZXN0b3JzPiA8L3JkZjpEZXNjcmlwdGlvbj4gPC9yZGY6UkRGPiA8L3g6eG1wbWV0YT4gPD94cGFja2V0IGVuZD0iciI/PuAwZKEAAAPESURBVDiNfVNbbFRVFF37nHPv3Jk7M0wfU4apU2spTdsULI9SHg1pfdQEHwmkopjwY/wwGuOX+mc0fBj98NEPAxrhR02MUbRBg0E0gDamxQpJLRqRMuLQOn0zz/s6x4+xLdMSV7J/9j7rrL3X2YeMYy8CPg3ej6OA7QbU9fSTKl/s9YZ+64LlEEIBi29rOk8BY4DVxz5CwJCsfT1gORDgDNAEYDld3pmRw/LaZDduRSYP7/uLfeCsjzUlHhF7O1+F4KNwPQg1fRNqaq7D/ezcF2o+W7XIYbFah4IRT86lhZqZEvAk5OVkn7OQ3apHgvfA0K5x3lYfdgcGP1Cp6VYAYNG1bvDpd5LBfa9cD/Q+f8O3Y/8sr2+0ncvnw3AcQqZQgVyhkqrXfMUpGnnKG/z12ZJawgk9d+yqseXRNHFTQiniZtTRm7oWWKzOtcfOhlEsMDU5u4nVx4aZmrm5c7FV8+DLKaPlgRmVywp4NkFJKNdiMpsVxq5Dk/6Hn/kHAOBJUrOZTuaNJXcDAKuJO/qG7nlZtBigUA4FWC7zte2dIzMgAcD7+fd7GTypAQCFK1wWitlQLuF2kC7xSMKCP1C62fU0BkPLAYCcSwu58LdOTFsp+5/9unSn//CrXIYBAPy+LOMtdw4CgJqZ0qzRr6vg0yWwQpyYgsZg/fJlJQoWAQDf0nSGUfWa7yA4ACD38eF4cejDtRQMuqT5JXFNkW56zDRl7tTrieLJozUAgICvQJWhH7h4sPOK/HOiF9lCLawisy+djoBbggzTA+NwUyOh/Lf98fwnr8VhOwQArCF+knc0vwHtQA/4rtYnwJkq2VoKMgOSqqMuDF3emodP93h3+07tsR4IileCJ6IDamJ2WI5Pdiw9Ti5PyOX5Kt9a607wjuZh2DYYGAM4y/L7tr4Av8+6rdPLsFnjHf1QygUIDIwAKUGxyrNs412f/h9T3L/tbd5cd45CflAkCKGmFkoVzsATNW/JS1f3wbLNlUTy+25oj/e8y7e3QOVLDQqqqVg+URsd4anpz72fxg6tmnXLhuMyNZ2U3wwDUpZy8AksBWfgd6/vp4CRLVONRqZ4d/v7UADms0AmD2TyECqZLpfQxQVqWHdCjY4vqfPNjUf1/XuSSkpALW+voHhVOZlziO72N50rqQOqaPsobKZZw7ojzukLAFTZh2MQHGXBAKoKX2RtJef5nk3HqSGeQsECCjZQXA6h/lrRNgDFGag2eoTGJ7aLh3a8J3ZvhCqsXgHSXzq4KlmqkKbms5tZdXgIYbNs1kX8C8PMiu6JVTfXAAAAAElFTkSuQmCC""/></svg>',
                        title: title,
                        color: 'blue',
                        anchor: new Microsoft.Maps.Point(15, 24)
                    });
                // anchor: new Microsoft.Maps.Point(24, 48)
                // dictTrips[title] = pin;
                // dictTrips[tripId] = pin;
                dictDelTrips[tripId] = pin;
                map.entities.push(pin);
                // map.setView({ center: loc, zoom: 12 });
            }
        }

        function MapDelTripWithStopNumber(latitude, longitude, tripId, title, stopNumber) {
            // if (!dictTrips[title]) {
            // if (!dictTrips[tripId]) {
            if (!dictDelTrips[tripId]) {
                var loc = new Microsoft.Maps.Location(latitude, longitude);
                // icon: '<svg xmlns:svg=""http://www.w3.org/2000/svg"" xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" width=""24"" height=""24""><image x=""0"" y=""0"" height=""24"" width=""24"" xlink:href=""data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAADAAAAAwCAYAAABXAvmHAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAASMSURBVGhD7ZpNaFRXFMfvmzczmXw4fjRqmqBVURw1belilBq1CylFSiuKKIqgsSDoQhdS2lIXXRhoKC7aRQqFMhZLqiDFIK0LqW3pqplNKSIjCH7AhKAx32PjTDKv9/88Sd+8zMy7X0O76A9C3rnz7rn3zL33/855iRV3ft7EDDB1pidJl6zQ+1PKGRwm6zlWyxIWObSzk0wWO38yTZdaaAeAiRczD5Mz6TsnqYk5j0fpqhRr6SK6YsxOru8JJVamdQPRCgCTL1z59ZzzZLyN5aaoVZDGGLNeiGejx985Xffx4Qy1SqMUQD51vTX/2eUvnJGJhH+ryIKtZS1ekIm+f+BUtHPXADULY9d9cnQZXQvxfPKXuop3B15l4zlq1WDyL+aM5ZqLmQcJ1hBL26+tm6BPhJBegcmNR1J88klWmKaWMmB7ePY7cFdqKk9WGSJhFlrblmm6fWEftQgRot9CPOv6NuGMTJafvB1i1splWXtzIm2/vvHignvftXt/7G3tF/EZ7sG98+A+sSUxBrUIIbwCcwf24aM2aioBE4vse+NskKqY8jOL8ApAKl21KYOr8YKD4h4oj3+LzYIxMBaZgQgdYnxr09f7u9joJLUQ2DYrlmajJ3Yfi517709qDSS845Uhlp++Wbyb7eCHOM4chz7hYCuN5pL8zKTDbyUDVUnqDPix2prd5VbRcfRBX/igJiW0Agi1LBnQeZKiL3yQqYRQAIXvf0vNSw9iUcbiDcpP0DngA748YCyMSWZVlFcAB7fxxvluMpWBD/hSRWsL/Rf4P4B/G+UAkNs8ffvDuRpAldybZz6oVD+IIBRAZO/2znlPTp6YOUNjwk/Miow/TfhrCYyFMcmsitYWKg4Ot+IpTaY06AsfZCqhFQASMiRmshkkmEvqskNl8ytRhHIh5CQzv/zBigNP5qfSY7l48faD/exZ4aab4wiAgAtf/9jLJ1+aBwFeS4S3buqp/+ajPmqpivAKoABHDUtmCTjQ+a+ufS6ynXAP7q1UimIMjEVmIFIVWW7LidRMf6biJJHLI7exmhemG374tIeaXaA2OLDY8+62mSnSJ6Wg6Gn8/UuhAwykS8qJ1QdvOfcHyaoAz2386UFgScmxVrUwVG9kCiF9iEPLF1/FPq0KJJYH6f0Jmjx8ur4lkQ7A7mjvsxoCAlAAPuGbTGGkA0AOj7dqgasgA/cFnyq1hdJzoJoiqSCrPF6UAggqzGXRqeyUAgCoablcZvBCShm8zNrwUkZGNv0oBwDCuzZ3W4uayJIHfeGDTCW0AnCL8jUvXvXXtEJANnnfyJ7tWnW1VgAgtKY1bTXVS72QBVZ93QT62ttelu7rRTuA+t6zffyblP4W0Qd9yVRGOwAQfrejW0aRkGbwb74kV1LFSABSisTvwR80VGXTj5EAgKgimVAeL8YCEFIkQ8rjxVgAIEiRTCmPF6MBBCmSKeXxYjQAUEmRTCqPF+MBlFUkw8rjxXgAwK9IppXHS00CKFGkGiiPl5oEAGYVqRbK40XpXw1EwWsY/NbJ94Oo2QoAKFItlOcfGPsbwh7tofehUHgAAAAASUVORK5CYII=""/></svg>',
                var pin = new Microsoft.Maps.Pushpin(loc,
                    {
                        //icon: '<svg xmlns:svg=""http://www.w3.org/2000/svg"" xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" width=""24"" height=""24""><image x=""0"" y=""0"" height=""24"" width=""24"" xlink:href=""data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAA8AAAAYCAYAAAAlBadpAAAACXBIWXMAAA7EAAAOxAGVKw4bAAAJjGlUWHRYTUw6Y29tLmFkb2JlLnhtcAAAAAAAPD94cGFja2V0IGJlZ2luPSLvu78iIGlkPSJXNU0wTXBDZWhpSHpyZVN6TlRjemtjOWQiPz4gPHg6eG1wbWV0YSB4bWxuczp4PSJhZG9iZTpuczptZXRhLyIgeDp4bXB0az0iQWRvYmUgWE1QIENvcmUgNi4wLWMwMDYgNzkuMTY0NzUzLCAyMDIxLzAyLzE1LTExOjUyOjEzICAgICAgICAiPiA8cmRmOlJERiB4bWxuczpyZGY9Imh0dHA6Ly93d3cudzMub3JnLzE5OTkvMDIvMjItcmRmLXN5bnRheC1ucyMiPiA8cmRmOkRlc2NyaXB0aW9uIHJkZjphYm91dD0iIiB4bWxuczp4bXA9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC8iIHhtbG5zOmRjPSJodHRwOi8vcHVybC5vcmcvZGMvZWxlbWVudHMvMS4xLyIgeG1sbnM6eG1wTU09Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC9tbS8iIHhtbG5zOnN0RXZ0PSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvc1R5cGUvUmVzb3VyY2VFdmVudCMiIHhtbG5zOnN0UmVmPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvc1R5cGUvUmVzb3VyY2VSZWYjIiB4bWxuczpwaG90b3Nob3A9Imh0dHA6Ly9ucy5hZG9iZS5jb20vcGhvdG9zaG9wLzEuMC8iIHhtcDpDcmVhdG9yVG9vbD0iQWRvYmUgUGhvdG9zaG9wIDIyLjMgKFdpbmRvd3MpIiB4bXA6Q3JlYXRlRGF0ZT0iMjAyMS0wNC0xMlQxMTozMDo0NC0wNzowMCIgeG1wOk1ldGFkYXRhRGF0ZT0iMjAyMS0wNC0xMlQxMTozMzoyOS0wNzowMCIgeG1wOk1vZGlmeURhdGU9IjIwMjEtMDQtMTJUMTE6MzM6MjktMDc6MDAiIGRjOmZvcm1hdD0iaW1hZ2UvcG5nIiB4bXBNTTpJbnN0YW5jZUlEPSJ4bXAuaWlkOjExMzRmNWM2LTdiNTktNGM0YS1iNGUzLWE3NGY2NTI3YjIyMiIgeG1wTU06RG9jdW1lbnRJRD0iYWRvYmU6ZG9jaWQ6cGhvdG9zaG9wOjhhMzMyY2M5LTAxMjQtMTE0OC05YmIzLTZkOGI2MTM3MThiNyIgeG1wTU06T3JpZ2luYWxEb2N1bWVudElEPSJ4bXAuZGlkOjZlOTBkZDgxLWIwNWEtZDk0My1hNDViLWM1N2RjOWI0NThjMSIgcGhvdG9zaG9wOkNvbG9yTW9kZT0iMyIgcGhvdG9zaG9wOklDQ1Byb2ZpbGU9InNSR0IgSUVDNjE5NjYtMi4xIj4gPHhtcE1NOkhpc3Rvcnk+IDxyZGY6U2VxPiA8cmRmOmxpIHN0RXZ0OmFjdGlvbj0iY3JlYXRlZCIgc3RFdnQ6aW5zdGFuY2VJRD0ieG1wLmlpZDo2ZTkwZGQ4MS1iMDVhLWQ5NDMtYTQ1Yi1jNTdkYzliNDU4YzEiIHN0RXZ0OndoZW49IjIwMjEtMDQtMTJUMTE6MzA6NDQtMDc6MDAiIHN0RXZ0OnNvZnR3YXJlQWdlbnQ9IkFkb2JlIFBob3Rvc2hvcCAyMi4zIChXaW5kb3dzKSIvPiA8cmRmOmxpIHN0RXZ0OmFjdGlvbj0ic2F2ZWQiIHN0RXZ0Omluc3RhbmNlSUQ9InhtcC5paWQ6ZjMyZmQ1NTEtN2Y3Zi03NDRjLWEzMGEtM2MxMjljMTQ3ZGVkIiBzdEV2dDp3aGVuPSIyMDIxLTA0LTEyVDExOjMzOjI5LTA3OjAwIiBzdEV2dDpzb2Z0d2FyZUFnZW50PSJBZG9iZSBQaG90b3Nob3AgMjIuMyAoV2luZG93cykiIHN0RXZ0OmNoYW5nZWQ9Ii8iLz4gPHJkZjpsaSBzdEV2dDphY3Rpb249ImNvbnZlcnRlZCIgc3RFdnQ6cGFyYW1ldGVycz0iZnJvbSBhcHBsaWNhdGlvbi92bmQuYWRvYmUucGhvdG9zaG9wIHRvIGltYWdlL3BuZyIvPiA8cmRmOmxpIHN0RXZ0OmFjdGlvbj0iZGVyaXZlZCIgc3RFdnQ6cGFyYW1ldGVycz0iY29udmVydGVkIGZyb20gYXBwbGljYXRpb24vdm5kLmFkb2JlLnBob3Rvc2hvcCB0byBpbWFnZS9wbmciLz4gPHJkZjpsaSBzdEV2dDphY3Rpb249InNhdmVkIiBzdEV2dDppbnN0YW5jZUlEPSJ4bXAuaWlkOjExMzRmNWM2LTdiNTktNGM0YS1iNGUzLWE3NGY2NTI3YjIyMiIgc3RFdnQ6d2hlbj0iMjAyMS0wNC0xMlQxMTozMzoyOS0wNzowMCIgc3RFdnQ6c29mdHdhcmVBZ2VudD0iQWRvYmUgUGhvdG9zaG9wIDIyLjMgKFdpbmRvd3MpIiBzdEV2dDpjaGFuZ2VkPSIvIi8+IDwvcmRmOlNlcT4gPC94bXBNTTpIaXN0b3J5PiA8eG1wTU06RGVyaXZlZEZyb20gc3RSZWY6aW5zdGFuY2VJRD0ieG1wLmlpZDpmMzJmZDU1MS03ZjdmLTc0NGMtYTMwYS0zYzEyOWMxNDdkZWQiIHN0UmVmOmRvY3VtZW50SUQ9InhtcC5kaWQ6NmU5MGRkODEtYjA1YS1kOTQzLWE0NWItYzU3ZGM5YjQ1OGMxIiBzdFJlZjpvcmlnaW5hbERvY3VtZW50SUQ9InhtcC5kaWQ6NmU5MGRkODEtYjA1YS1kOTQzLWE0NWItYzU3ZGM5YjQ1OGMxIi8+IDxwaG90b3Nob3A6RG9jdW1lbnRBbmNlc3RvcnM+IDxyZGY6QmFnPiA8cmRmOmxpPmFkb2JlOmRvY2lkOnBob3Rvc2hvcDo2YzNiOWJjYS1mOTc4LTk3NDEtYTU5My0zYTg0OWU2YmY2YWM8L3JkZjpsaT4gPHJkZjpsaT54bXAuZGlkOjQ1NjE5NzhmLWY3NmQtOTc0YS1hNGY2LWE0MTVjYWRkMmU0OTwvcmRmOmxpPiA8L3JkZjpCYWc+IDwvcGhvdG9zaG9wOkRvY3VtZW50QW5jZXN0b3JzPiA8L3JkZjpEZXNjcmlwdGlvbj4gPC9yZGY6UkRGPiA8L3g6eG1wbWV0YT4gPD94cGFja2V0IGVuZD0iciI/PuAwZKEAAAPESURBVDiNfVNbbFRVFF37nHPv3Jk7M0wfU4apU2spTdsULI9SHg1pfdQEHwmkopjwY/wwGuOX+mc0fBj98NEPAxrhR02MUbRBg0E0gDamxQpJLRqRMuLQOn0zz/s6x4+xLdMSV7J/9j7rrL3X2YeMYy8CPg3ej6OA7QbU9fSTKl/s9YZ+64LlEEIBi29rOk8BY4DVxz5CwJCsfT1gORDgDNAEYDld3pmRw/LaZDduRSYP7/uLfeCsjzUlHhF7O1+F4KNwPQg1fRNqaq7D/ezcF2o+W7XIYbFah4IRT86lhZqZEvAk5OVkn7OQ3apHgvfA0K5x3lYfdgcGP1Cp6VYAYNG1bvDpd5LBfa9cD/Q+f8O3Y/8sr2+0ncvnw3AcQqZQgVyhkqrXfMUpGnnKG/z12ZJawgk9d+yqseXRNHFTQiniZtTRm7oWWKzOtcfOhlEsMDU5u4nVx4aZmrm5c7FV8+DLKaPlgRmVywp4NkFJKNdiMpsVxq5Dk/6Hn/kHAOBJUrOZTuaNJXcDAKuJO/qG7nlZtBigUA4FWC7zte2dIzMgAcD7+fd7GTypAQCFK1wWitlQLuF2kC7xSMKCP1C62fU0BkPLAYCcSwu58LdOTFsp+5/9unSn//CrXIYBAPy+LOMtdw4CgJqZ0qzRr6vg0yWwQpyYgsZg/fJlJQoWAQDf0nSGUfWa7yA4ACD38eF4cejDtRQMuqT5JXFNkW56zDRl7tTrieLJozUAgICvQJWhH7h4sPOK/HOiF9lCLawisy+djoBbggzTA+NwUyOh/Lf98fwnr8VhOwQArCF+knc0vwHtQA/4rtYnwJkq2VoKMgOSqqMuDF3emodP93h3+07tsR4IileCJ6IDamJ2WI5Pdiw9Ti5PyOX5Kt9a607wjuZh2DYYGAM4y/L7tr4Av8+6rdPLsFnjHf1QygUIDIwAKUGxyrNs412f/h9T3L/tbd5cd45CflAkCKGmFkoVzsATNW/JS1f3wbLNlUTy+25oj/e8y7e3QOVLDQqqqVg+URsd4anpz72fxg6tmnXLhuMyNZ2U3wwDUpZy8AksBWfgd6/vp4CRLVONRqZ4d/v7UADms0AmD2TyECqZLpfQxQVqWHdCjY4vqfPNjUf1/XuSSkpALW+voHhVOZlziO72N50rqQOqaPsobKZZw7ojzukLAFTZh2MQHGXBAKoKX2RtJef5nk3HqSGeQsECCjZQXA6h/lrRNgDFGag2eoTGJ7aLh3a8J3ZvhCqsXgHSXzq4KlmqkKbms5tZdXgIYbNs1kX8C8PMiu6JVTfXAAAAAElFTkSuQmCC""/></svg>',
                        title: title,
                        color: 'blue',
                        anchor: new Microsoft.Maps.Point(15, 24),
                        text: stopNumber,
                    });
                // anchor: new Microsoft.Maps.Point(24, 48)
                // dictTrips[title] = pin;
                // dictTrips[tripId] = pin;
                dictDelTrips[tripId] = pin;
                map.entities.push(pin);
                // alert('obj.getTitle(): ' + obj.getTitle() + 'tripId: ' + tripId + ' title: ' + title);
                // map.setView({ center: loc, zoom: 12 });
            }
        }

        function MapPUDelTripWithStopNumber(latitude, longitude, tripId, title, stopNumber) {
            // if (!dictTrips[title]) {
            // if (!dictTrips[tripId]) {
            if (!dictDelTrips[tripId]) {
                var loc = new Microsoft.Maps.Location(latitude, longitude);
                // icon: '<svg xmlns:svg=""http://www.w3.org/2000/svg"" xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" width=""24"" height=""24""><image x=""0"" y=""0"" height=""24"" width=""24"" xlink:href=""data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAADAAAAAwCAYAAABXAvmHAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAASMSURBVGhD7ZpNaFRXFMfvmzczmXw4fjRqmqBVURw1belilBq1CylFSiuKKIqgsSDoQhdS2lIXXRhoKC7aRQqFMhZLqiDFIK0LqW3pqplNKSIjCH7AhKAx32PjTDKv9/88Sd+8zMy7X0O76A9C3rnz7rn3zL33/855iRV3ft7EDDB1pidJl6zQ+1PKGRwm6zlWyxIWObSzk0wWO38yTZdaaAeAiRczD5Mz6TsnqYk5j0fpqhRr6SK6YsxOru8JJVamdQPRCgCTL1z59ZzzZLyN5aaoVZDGGLNeiGejx985Xffx4Qy1SqMUQD51vTX/2eUvnJGJhH+ryIKtZS1ekIm+f+BUtHPXADULY9d9cnQZXQvxfPKXuop3B15l4zlq1WDyL+aM5ZqLmQcJ1hBL26+tm6BPhJBegcmNR1J88klWmKaWMmB7ePY7cFdqKk9WGSJhFlrblmm6fWEftQgRot9CPOv6NuGMTJafvB1i1splWXtzIm2/vvHignvftXt/7G3tF/EZ7sG98+A+sSUxBrUIIbwCcwf24aM2aioBE4vse+NskKqY8jOL8ApAKl21KYOr8YKD4h4oj3+LzYIxMBaZgQgdYnxr09f7u9joJLUQ2DYrlmajJ3Yfi517709qDSS845Uhlp++Wbyb7eCHOM4chz7hYCuN5pL8zKTDbyUDVUnqDPix2prd5VbRcfRBX/igJiW0Agi1LBnQeZKiL3yQqYRQAIXvf0vNSw9iUcbiDcpP0DngA748YCyMSWZVlFcAB7fxxvluMpWBD/hSRWsL/Rf4P4B/G+UAkNs8ffvDuRpAldybZz6oVD+IIBRAZO/2znlPTp6YOUNjwk/Miow/TfhrCYyFMcmsitYWKg4Ot+IpTaY06AsfZCqhFQASMiRmshkkmEvqskNl8ytRhHIh5CQzv/zBigNP5qfSY7l48faD/exZ4aab4wiAgAtf/9jLJ1+aBwFeS4S3buqp/+ajPmqpivAKoABHDUtmCTjQ+a+ufS6ynXAP7q1UimIMjEVmIFIVWW7LidRMf6biJJHLI7exmhemG374tIeaXaA2OLDY8+62mSnSJ6Wg6Gn8/UuhAwykS8qJ1QdvOfcHyaoAz2386UFgScmxVrUwVG9kCiF9iEPLF1/FPq0KJJYH6f0Jmjx8ur4lkQ7A7mjvsxoCAlAAPuGbTGGkA0AOj7dqgasgA/cFnyq1hdJzoJoiqSCrPF6UAggqzGXRqeyUAgCoablcZvBCShm8zNrwUkZGNv0oBwDCuzZ3W4uayJIHfeGDTCW0AnCL8jUvXvXXtEJANnnfyJ7tWnW1VgAgtKY1bTXVS72QBVZ93QT62ttelu7rRTuA+t6zffyblP4W0Qd9yVRGOwAQfrejW0aRkGbwb74kV1LFSABSisTvwR80VGXTj5EAgKgimVAeL8YCEFIkQ8rjxVgAIEiRTCmPF6MBBCmSKeXxYjQAUEmRTCqPF+MBlFUkw8rjxXgAwK9IppXHS00CKFGkGiiPl5oEAGYVqRbK40XpXw1EwWsY/NbJ94Oo2QoAKFItlOcfGPsbwh7tofehUHgAAAAASUVORK5CYII=""/></svg>',
                var pin = new Microsoft.Maps.Pushpin(loc,
                    {
                        //icon: '<svg xmlns:svg=""http://www.w3.org/2000/svg"" xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" width=""24"" height=""24""><image x=""0"" y=""0"" height=""24"" width=""24"" xlink:href=""data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAA8AAAAYCAYAAAAlBadpAAAACXBIWXMAAA7EAAAOxAGVKw4bAAAJjGlUWHRYTUw6Y29tLmFkb2JlLnhtcAAAAAAAPD94cGFja2V0IGJlZ2luPSLvu78iIGlkPSJXNU0wTXBDZWhpSHpyZVN6TlRjemtjOWQiPz4gPHg6eG1wbWV0YSB4bWxuczp4PSJhZG9iZTpuczptZXRhLyIgeDp4bXB0az0iQWRvYmUgWE1QIENvcmUgNi4wLWMwMDYgNzkuMTY0NzUzLCAyMDIxLzAyLzE1LTExOjUyOjEzICAgICAgICAiPiA8cmRmOlJERiB4bWxuczpyZGY9Imh0dHA6Ly93d3cudzMub3JnLzE5OTkvMDIvMjItcmRmLXN5bnRheC1ucyMiPiA8cmRmOkRlc2NyaXB0aW9uIHJkZjphYm91dD0iIiB4bWxuczp4bXA9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC8iIHhtbG5zOmRjPSJodHRwOi8vcHVybC5vcmcvZGMvZWxlbWVudHMvMS4xLyIgeG1sbnM6eG1wTU09Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC9tbS8iIHhtbG5zOnN0RXZ0PSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvc1R5cGUvUmVzb3VyY2VFdmVudCMiIHhtbG5zOnN0UmVmPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvc1R5cGUvUmVzb3VyY2VSZWYjIiB4bWxuczpwaG90b3Nob3A9Imh0dHA6Ly9ucy5hZG9iZS5jb20vcGhvdG9zaG9wLzEuMC8iIHhtcDpDcmVhdG9yVG9vbD0iQWRvYmUgUGhvdG9zaG9wIDIyLjMgKFdpbmRvd3MpIiB4bXA6Q3JlYXRlRGF0ZT0iMjAyMS0wNC0xMlQxMTozMDo0NC0wNzowMCIgeG1wOk1ldGFkYXRhRGF0ZT0iMjAyMS0wNC0xMlQxMTozMzoyOS0wNzowMCIgeG1wOk1vZGlmeURhdGU9IjIwMjEtMDQtMTJUMTE6MzM6MjktMDc6MDAiIGRjOmZvcm1hdD0iaW1hZ2UvcG5nIiB4bXBNTTpJbnN0YW5jZUlEPSJ4bXAuaWlkOjExMzRmNWM2LTdiNTktNGM0YS1iNGUzLWE3NGY2NTI3YjIyMiIgeG1wTU06RG9jdW1lbnRJRD0iYWRvYmU6ZG9jaWQ6cGhvdG9zaG9wOjhhMzMyY2M5LTAxMjQtMTE0OC05YmIzLTZkOGI2MTM3MThiNyIgeG1wTU06T3JpZ2luYWxEb2N1bWVudElEPSJ4bXAuZGlkOjZlOTBkZDgxLWIwNWEtZDk0My1hNDViLWM1N2RjOWI0NThjMSIgcGhvdG9zaG9wOkNvbG9yTW9kZT0iMyIgcGhvdG9zaG9wOklDQ1Byb2ZpbGU9InNSR0IgSUVDNjE5NjYtMi4xIj4gPHhtcE1NOkhpc3Rvcnk+IDxyZGY6U2VxPiA8cmRmOmxpIHN0RXZ0OmFjdGlvbj0iY3JlYXRlZCIgc3RFdnQ6aW5zdGFuY2VJRD0ieG1wLmlpZDo2ZTkwZGQ4MS1iMDVhLWQ5NDMtYTQ1Yi1jNTdkYzliNDU4YzEiIHN0RXZ0OndoZW49IjIwMjEtMDQtMTJUMTE6MzA6NDQtMDc6MDAiIHN0RXZ0OnNvZnR3YXJlQWdlbnQ9IkFkb2JlIFBob3Rvc2hvcCAyMi4zIChXaW5kb3dzKSIvPiA8cmRmOmxpIHN0RXZ0OmFjdGlvbj0ic2F2ZWQiIHN0RXZ0Omluc3RhbmNlSUQ9InhtcC5paWQ6ZjMyZmQ1NTEtN2Y3Zi03NDRjLWEzMGEtM2MxMjljMTQ3ZGVkIiBzdEV2dDp3aGVuPSIyMDIxLTA0LTEyVDExOjMzOjI5LTA3OjAwIiBzdEV2dDpzb2Z0d2FyZUFnZW50PSJBZG9iZSBQaG90b3Nob3AgMjIuMyAoV2luZG93cykiIHN0RXZ0OmNoYW5nZWQ9Ii8iLz4gPHJkZjpsaSBzdEV2dDphY3Rpb249ImNvbnZlcnRlZCIgc3RFdnQ6cGFyYW1ldGVycz0iZnJvbSBhcHBsaWNhdGlvbi92bmQuYWRvYmUucGhvdG9zaG9wIHRvIGltYWdlL3BuZyIvPiA8cmRmOmxpIHN0RXZ0OmFjdGlvbj0iZGVyaXZlZCIgc3RFdnQ6cGFyYW1ldGVycz0iY29udmVydGVkIGZyb20gYXBwbGljYXRpb24vdm5kLmFkb2JlLnBob3Rvc2hvcCB0byBpbWFnZS9wbmciLz4gPHJkZjpsaSBzdEV2dDphY3Rpb249InNhdmVkIiBzdEV2dDppbnN0YW5jZUlEPSJ4bXAuaWlkOjExMzRmNWM2LTdiNTktNGM0YS1iNGUzLWE3NGY2NTI3YjIyMiIgc3RFdnQ6d2hlbj0iMjAyMS0wNC0xMlQxMTozMzoyOS0wNzowMCIgc3RFdnQ6c29mdHdhcmVBZ2VudD0iQWRvYmUgUGhvdG9zaG9wIDIyLjMgKFdpbmRvd3MpIiBzdEV2dDpjaGFuZ2VkPSIvIi8+IDwvcmRmOlNlcT4gPC94bXBNTTpIaXN0b3J5PiA8eG1wTU06RGVyaXZlZEZyb20gc3RSZWY6aW5zdGFuY2VJRD0ieG1wLmlpZDpmMzJmZDU1MS03ZjdmLTc0NGMtYTMwYS0zYzEyOWMxNDdkZWQiIHN0UmVmOmRvY3VtZW50SUQ9InhtcC5kaWQ6NmU5MGRkODEtYjA1YS1kOTQzLWE0NWItYzU3ZGM5YjQ1OGMxIiBzdFJlZjpvcmlnaW5hbERvY3VtZW50SUQ9InhtcC5kaWQ6NmU5MGRkODEtYjA1YS1kOTQzLWE0NWItYzU3ZGM5YjQ1OGMxIi8+IDxwaG90b3Nob3A6RG9jdW1lbnRBbmNlc3RvcnM+IDxyZGY6QmFnPiA8cmRmOmxpPmFkb2JlOmRvY2lkOnBob3Rvc2hvcDo2YzNiOWJjYS1mOTc4LTk3NDEtYTU5My0zYTg0OWU2YmY2YWM8L3JkZjpsaT4gPHJkZjpsaT54bXAuZGlkOjQ1NjE5NzhmLWY3NmQtOTc0YS1hNGY2LWE0MTVjYWRkMmU0OTwvcmRmOmxpPiA8L3JkZjpCYWc+IDwvcGhvdG9zaG9wOkRvY3VtZW50QW5jZXN0b3JzPiA8L3JkZjpEZXNjcmlwdGlvbj4gPC9yZGY6UkRGPiA8L3g6eG1wbWV0YT4gPD94cGFja2V0IGVuZD0iciI/PuAwZKEAAAPESURBVDiNfVNbbFRVFF37nHPv3Jk7M0wfU4apU2spTdsULI9SHg1pfdQEHwmkopjwY/wwGuOX+mc0fBj98NEPAxrhR02MUbRBg0E0gDamxQpJLRqRMuLQOn0zz/s6x4+xLdMSV7J/9j7rrL3X2YeMYy8CPg3ej6OA7QbU9fSTKl/s9YZ+64LlEEIBi29rOk8BY4DVxz5CwJCsfT1gORDgDNAEYDld3pmRw/LaZDduRSYP7/uLfeCsjzUlHhF7O1+F4KNwPQg1fRNqaq7D/ezcF2o+W7XIYbFah4IRT86lhZqZEvAk5OVkn7OQ3apHgvfA0K5x3lYfdgcGP1Cp6VYAYNG1bvDpd5LBfa9cD/Q+f8O3Y/8sr2+0ncvnw3AcQqZQgVyhkqrXfMUpGnnKG/z12ZJawgk9d+yqseXRNHFTQiniZtTRm7oWWKzOtcfOhlEsMDU5u4nVx4aZmrm5c7FV8+DLKaPlgRmVywp4NkFJKNdiMpsVxq5Dk/6Hn/kHAOBJUrOZTuaNJXcDAKuJO/qG7nlZtBigUA4FWC7zte2dIzMgAcD7+fd7GTypAQCFK1wWitlQLuF2kC7xSMKCP1C62fU0BkPLAYCcSwu58LdOTFsp+5/9unSn//CrXIYBAPy+LOMtdw4CgJqZ0qzRr6vg0yWwQpyYgsZg/fJlJQoWAQDf0nSGUfWa7yA4ACD38eF4cejDtRQMuqT5JXFNkW56zDRl7tTrieLJozUAgICvQJWhH7h4sPOK/HOiF9lCLawisy+djoBbggzTA+NwUyOh/Lf98fwnr8VhOwQArCF+knc0vwHtQA/4rtYnwJkq2VoKMgOSqqMuDF3emodP93h3+07tsR4IileCJ6IDamJ2WI5Pdiw9Ti5PyOX5Kt9a607wjuZh2DYYGAM4y/L7tr4Av8+6rdPLsFnjHf1QygUIDIwAKUGxyrNs412f/h9T3L/tbd5cd45CflAkCKGmFkoVzsATNW/JS1f3wbLNlUTy+25oj/e8y7e3QOVLDQqqqVg+URsd4anpz72fxg6tmnXLhuMyNZ2U3wwDUpZy8AksBWfgd6/vp4CRLVONRqZ4d/v7UADms0AmD2TyECqZLpfQxQVqWHdCjY4vqfPNjUf1/XuSSkpALW+voHhVOZlziO72N50rqQOqaPsobKZZw7ojzukLAFTZh2MQHGXBAKoKX2RtJef5nk3HqSGeQsECCjZQXA6h/lrRNgDFGag2eoTGJ7aLh3a8J3ZvhCqsXgHSXzq4KlmqkKbms5tZdXgIYbNs1kX8C8PMiu6JVTfXAAAAAElFTkSuQmCC""/></svg>',
                        title: title,
                        color: 'red',
                        anchor: new Microsoft.Maps.Point(15, 24),
                        text: stopNumber
                    });
                // anchor: new Microsoft.Maps.Point(24, 48)
                // dictTrips[title] = pin;
                // dictTrips[tripId] = pin;
                dictDelTrips[tripId] = pin;
                map.entities.push(pin);
                // map.setView({ center: loc, zoom: 12 });
            }
        }

        /*function MapTripInfobox(latitude, longitude, tripId, content) {
            if (!dictTripsInfoboxes[tripId]) {
                var loc = new Microsoft.Maps.Location(latitude, longitude);
                var infobox = new Microsoft.Maps.Infobox(loc,
                    {
                        htmlContent: infoboxTemplate.replace('{title}', tripId).replace('{description}', content),
                        offset: new Microsoft.Maps.Point(24, 0)
                    });
                dictTripsInfoboxes[tripId] = infobox;
                infobox.setMap(map);
            }
        }*/

        function MapPUTripInfobox(latitude, longitude, tripId, content) {
            if (!dictPUTripsInfoboxes[tripId]) {
                var loc = new Microsoft.Maps.Location(latitude, longitude);
                var infobox = new Microsoft.Maps.Infobox(loc,
                    {
                        htmlContent: fillInfoboxTemplate(tripId, content),
                        offset: new Microsoft.Maps.Point(24, 0)
                    });
                dictPUTripsInfoboxes[tripId] = infobox;
                infobox.setMap(map);
            }
        }

        function MapDelTripInfobox(latitude, longitude, tripId, content) {
            if (!dictDelTripsInfoboxes[tripId]) {
                var loc = new Microsoft.Maps.Location(latitude, longitude);
                var infobox = new Microsoft.Maps.Infobox(loc,
                    {
                        htmlContent: fillInfoboxTemplate(tripId, content),
                        offset: new Microsoft.Maps.Point(24, 0)
                    });
                dictDelTripsInfoboxes[tripId] = infobox;
                infobox.setMap(map);
            }
        }


        function RemoveTrip(tripId, title) {
            // delete dictTrips[tripId];
            delete dictPUTrips[tripId];
            delete dictDelTrips[tripId];
            for (var i = 0; i < map.entities.getLength(); i++) {
                var obj = map.entities.get(i);
                if (obj instanceof Microsoft.Maps.Pushpin) {
                    // alert('obj.getTitle(): ' + obj.getTitle() + 'tripId: ' + tripId + ' title: ' + title);
                    // if (obj.getTitle() === tripId) {
                    if (obj.getTitle() === title || obj.getTitle() === tripId) {
                        map.entities.removeAt(i);
                        i--;
                        // break;
                    }
                }
            }
            // RemoveTripInfobox(tripId);
            RemovePUTripInfobox(tripId);
            RemoveDelTripInfobox(tripId);
        }

        function RemovePUTrip(tripId, title) {
            // delete dictTrips[tripId];
            delete dictPUTrips[tripId];
            for (var i = 0; i < map.entities.getLength(); i++) {
                var obj = map.entities.get(i);
                if (obj instanceof Microsoft.Maps.Pushpin) {
                    // alert('obj.getTitle(): ' + obj.getTitle() + 'tripId: ' + tripId + ' title: ' + title);
                    // if (obj.getTitle() === tripId) {
                    if (obj.getTitle() === title || obj.getTitle() === tripId) {
                        map.entities.removeAt(i);
                        i--;
                        // break;
                    }
                }
            }
                        
            // RemoveTripInfobox(tripId);
            RemovePUTripInfobox(tripId);
        }

        /*
        function RemoveTripInfobox(tripId) {
            //if (dictTripsInfoboxes[tripId]) {
            //    dictTripsInfoboxes[tripId].setOptions({ visible: false });
            //    delete dictTripsInfoboxes[tripId];
            //}
            if (dictPUTripsInfoboxes[tripId]) {
                dictPUTripsInfoboxes[tripId].setOptions({ visible: false });
                delete dictPUTripsInfoboxes[tripId];
            }
            if (dictDelTripsInfoboxes[tripId]) {
                dictDelTripsInfoboxes[tripId].setOptions({ visible: false });
                delete dictDelTripsInfoboxes[tripId];
            }
        }
        */
        function RemovePUTripInfobox(tripId) {
            if (dictPUTripsInfoboxes[tripId]) {
                for (var i = 0; i < map.entities.getLength(); i++) {
                    var obj = map.entities.get(i);
                    if (obj instanceof Microsoft.Maps.Infobox) {
                        if (obj.getTitle() == dictDriversInfoboxes[tripId].getTitle()) {
                            map.entities.removeAt(i);
                            break;
                        }
                    }
                }
                dictPUTripsInfoboxes[tripId].setOptions({ visible: false });
                delete dictPUTripsInfoboxes[tripId];
            }
        }

        function RemoveDelTripInfobox(tripId) {
            if (dictDelTripsInfoboxes[tripId]) {
                for (var i = 0; i < map.entities.getLength(); i++) {
                    var obj = map.entities.get(i);
                    if (obj instanceof Microsoft.Maps.Infobox) {
                        if (obj.getTitle() == dictDriversInfoboxes[tripId].getTitle()) {
                            map.entities.removeAt(i);
                            break;
                        }
                    }
                }
                dictDelTripsInfoboxes[tripId].setOptions({ visible: false });
                delete dictDelTripsInfoboxes[tripId];
            }
        }

        function RemoveTripsForDriver() {
            // alert('RemoveTripsForDriver arguments.length: ' + arguments.length);
            for (i = 0; i < arguments.length;) {
                var tripId = arguments[i];
                var title = arguments[i + 1];
                // alert('tripId: ' + tripId + ', title: ' + title);
                RemoveTrip(tripId, title);
                i += 2;
            }
        }

        function RemoveAllTrips() {
            /*for (var key in dictTrips) {
                RemoveTrip(key, dictTrips[key].getTitle());
            }*/
            for (var key in dictPUTrips) {
                RemoveTrip(key, dictPUTrips[key].getTitle());
            }
            for (var key in dictDelTrips) {
                RemoveTrip(key, dictDelTrips[key].getTitle());
            }

            // Just in case
            //alert('map.entities.getLength(): ' + map.entities.getLength());
            //for (var i = 0; i < map.entities.getLength(); i++) {
            //    var obj = map.entities.get(i);
            //    if (obj instanceof Microsoft.Maps.Pushpin) {
            //        //alert('obj.getTitle(): ' + obj.getTitle() + 'tripId: ' + tripId + ' title: ' + title);
            //        map.entities.removeAt(i);         
            //    }
            //    //map.entities.removeAt(i);
            //}
        }

        function RemoveEverything() {
            for (var i = 0; i < map.entities.getLength(); i++) {
                // var obj = map.entities.get(i);
                // if (obj instanceof Microsoft.Maps.Pushpin) {
                //     alert('obj.getTitle(): ' + obj.getTitle() + 'tripId: ' + tripId + ' title: ' + title);
                //     map.entities.removeAt(i);
                // }
                map.entities.removeAt(i);
            }
            map.entities.clear();
        }

        function CentreMapOnPoint(latitude, longitude) {
            var loc = new Microsoft.Maps.Location(latitude, longitude);
            //map.setView({ center: loc, zoom: 12 });
            map.setView({ center: loc });
        }


        // 
        // Routes
        //

        function MapRoute() {
            var locs = [];
            for (i = 0; i < arguments.length; i++) {
                var pieces = arguments[i].split(',');
                var loc = new Microsoft.Maps.Location(pieces[0], pieces[1]);
                locs.push(loc);
            }

            var line = new Microsoft.Maps.Polyline(locs, {
                strokeColor: 'red',
                strokeThickness: 3
            });

            map.entities.push(line);
        }


        //
        // Failed experiments
        //
        function MapDriverWithIcon(latitude, longitude, driver, color, icon) {
            // Check that it doesn't exist
            if (!dictDrivers[driver]) {
                var loc = new Microsoft.Maps.Location(latitude, longitude);
                var pin = new Microsoft.Maps.Pushpin(loc, { title: driver, color: color, icon: icon });
                dictDrivers[driver] = pin;
                map.entities.push(pin);
                //map.setView({ center: loc, zoom: 12 }); // No longer setting the centre
            }
        }

        function MapDriver2(latitude, longitude, driver, color) {
            // Check that it doesn't exist
            if (!dictDrivers[driver]) {
                pin = CreatePin(latitude, longitude, driver, color);
                dictDrivers[driver] = pin;
                //map.setView({ center: loc, zoom: 12 }); // No longer setting the centre
            }
        }

        function RemoveDriver2(driver) {
            delete dictDrivers[driver];
            RemovePin(driver);
        }

        function CreatePin(latitude, longitude, title, color) {
            var loc = new Microsoft.Maps.Location(latitude, longitude);
            var pin = new Microsoft.Maps.Pushpin(loc, { title: title, color: color });
            map.entities.push(pin);

            return pin;
        }

        function RemovePin(title) {
            for (var i = 0; i < map.entities.getLength(); i++) {
                var obj = map.entities.get(i);
                if (obj instanceof Microsoft.Maps.Pushpin) {
                    // alert(""pin: "" + obj.getTitle());
                    if (obj.getTitle() === title) {
                        // alert(""Removing pin: "" + obj.getTitle());
                        map.entities.removeAt(i);
                        break;
                    }
                    // map.entities.removeAt(i);
                }
            }
        }


        //
        // End of public methods
        //

        var lastZoomLevel, lastMapTypeId;

        function updateDynamicLabels() {
            //Get all the label pushpins in the layer.
            var labels = dynamicLabelLayer.getPrimitives();

            var zoomLevel = map.getZoom();
            var mapTypeId = map.getMapTypeId();

            //Only update the labels if the zoom level or map type has changed.
            if (zoomLevel !== lastZoomLevel || lastMapTypeId !== mapTypeId) {
                var color = 'black';

                switch (mapTypeId) {
                    case Microsoft.Maps.MapTypeId.aerial:
                    case Microsoft.Maps.MapTypeId.birdseye:
                    case Microsoft.Maps.MapTypeId.canvasDark:
                    case Microsoft.Maps.MapTypeId.grayscale:
                        color = 'white'
                        break;
                }

                //Loop through then, check their zoom level range and hide/show accoridngly.
                for (var i = 0; i < labels.length; i++) {
                    if (labels[i].metadata && labels[i].metadata.zoomRange) {
                        if (zoomLevel <= labels[i].metadata.zoomRange.max && zoomLevel >= labels[i].metadata.zoomRange.min) {
                            labels[i].setOptions({
                                icon: createLabelIcon(labels[i].getText(), color, labels[i].metadata.fontSize, labels[i].metadata.fontFamily),
                                visible: true
                            });
                        } else {
                            labels[i].setOptions({ visible: false });
                        }
                    }
                }
            }

            lastZoomLevel = zoomLevel;
            lastMapTypeId = mapTypeId;
        }

        function createLabelPushpin(location, text, textColor, fontSize, fontFamily) {
            //Add some default values.
            textColor = textColor || 'black';
            fontSize = fontSize || 16;
            fontFamily = fontFamily || 'arial';

            var width = measureTextWidth(text, fontSize, fontFamily);

            var pin = new Microsoft.Maps.Pushpin(location, {
                icon: createLabelIcon(text, textColor, fontSize, fontFamily),
                text: text,
                anchor: new Microsoft.Maps.Point(width / 2, fontSize / 2)
            });

            //Store font info in metadata so we can update icon if needed.
            pin.metadata = {
                textColor: textColor,
                fontSize: fontSize,
                fontFamily: fontFamily
            };

            return pin;
        }

        function createLabelIcon(text, textColor, fontSize, fontFamily) {
            //Add some default values.
            textColor = textColor || 'black';
            fontSize = fontSize || 16;
            fontFamily = fontFamily || 'arial';

            var width = measureTextWidth(text, fontSize, fontFamily);

            return labelPushpinTemplate.replace('{width}', width)
                .replace('{height}', fontSize * 1.2)
                .replace('{x}', width / 2)
                .replace('{y}', fontSize)
                .replace('{textColor}', textColor)
                .replace('{fontSize}', fontSize)
                .replace('{fontFamily}', fontFamily);
        }

        var offScreenCanvas;

        function measureTextWidth(text, fontSize, fontFamily) {
            //Calculate text string length in pixels by using an off screen canvas.
            if (!offScreenCanvas) {
                offScreenCanvas = document.createElement('canvas').getContext(""2d"");
            }

            offScreenCanvas.font = fontSize + 'px ' + fontFamily;
            return offScreenCanvas.measureText(text).width;
        }

        // From https://stackoverflow.com/questions/65354344/how-detect-a-mouse-click-in-webview2-c-vb-net
        document.addEventListener('click', function (event) {
            let elem = event.target;
            let jsonObject =
            {
                Key: 'click',
                Value: elem.name || elem.id || elem.tagName || 'Unknown'
            };
            window.chrome.webview.postMessage(jsonObject);
        });

    </script>
    <script type='text/javascript' src='https://www.bing.com/api/maps/mapcontrol?callback=GetMap&key=[BING_MAPS_KEY]' async defer></script>

    <style>
        /* CSS styles used by custom infobox template */
        .customInfobox {
            background-color: rgba(0,0,0,0.5);
            color: white;
            max-width: 200px;
            border-radius: 10px;
            padding: 10px;
            font: 12px Segoe UI, arial,sans-serif;
            font-size: 12px;
            pointer-events: auto !important;
        }

        .customInfobox .title {
            font-size: 14px;
            font-weight: bold;
            font: 12px Segoe UI, arial,sans-serif;
            margin-bottom: 5px;
        }

        a.customInfoboxCloseButton:link, a.customInfoboxCloseButton:visited {
            color: white;
            text-decoration: none;
            position: absolute;
            top: 0px;
            right: 10px;
            font-family: 'Segoe UI', Tahoma, Geneva, Verdana, sans-serif;
            font-weight: bold;
            font-size: 14px;
        }

        .pushpinStyle div {
            color: black !important; /*Make Pushpin text black*/
            left: 5px !important; /*Since Pushpin text is absolutely positioned, this will cause the text to be 5 pixels from the left instead of 0 pixels */
            text-shadow: 1px 0px white, -1px 0px white, 0px -1px white, 0px 1px white; /*Give the text all around white text shadow so it looks nice on browsers that support it*/
            font: 12px Segoe UI, arial,sans-serif;
            !important // override default fonts
        }

        .customInfoBoxStyle div {
            color: black !important; /*Make Pushpin text black*/
            left: 5px !important; /*Since Pushpin text is absolutely positioned, this will cause the text to be 5 pixels from the left instead of 0 pixels */
            text-shadow: 1px 0px white, -1px 0px white, 0px -1px white, 0px 1px white; /*Give the text all around white text shadow so it looks nice on browsers that support it*/
            font: 12px Segoe UI, arial,sans-serif;
            !important // override default fonts
        }

    </style>

</head>
<body>
    <div id=""myMap"" style=""position:relative;""></div>
    <div id='printoutPanel'></div>
</body>
</html>









         ";
    }
}
