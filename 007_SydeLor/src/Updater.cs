/*
 * Polls an update server in the background for a plain-text version number and compares it with
 * the running program's version. When the server's number is higher, it downloads the installer
 * into a folder under the user's documents and calls the caller's callback. The constructor builds
 * URIs for the reseller's folder and falls back to the Default folder when the reseller's version
 * file can't be fetched. It repeats the check while the interval is positive. Both URIs and the
 * installer path are shared state, set by one step and read by the next, and the finalizer deletes
 * the installer unless RunInstall ran.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Timers;
using Microsoft.Win32;
using Utils;
using System.Diagnostics;

namespace SydeLor
{
    public class Updater
    {
        private const string BASE_URI = "https://updates.example/downloads";  // e.g. https://updates.example/downloads/Name/Default/CurrentVersion.txt
        private const string VERSION_FILE_NAME = "CurrentVersion.txt";
        private const string DEFAULT_RESELLER = "Default";
        private const string UPDATES_FOLDER = @"Pelrimex\Software Updates\";

        private const int DEFAULT_POLLING_INTERVAL_IN_MINUTES = 60;

        /// <summary>
        /// The update server's base address: the appSettings key "UpdateUri" in the program's .config file, else BASE_URI.
        /// </summary>
        public static string BaseUri = ConfigurationManager.AppSettings["UpdateUri"] ?? BASE_URI;

        /// <summary>
        /// Compared against the server's number; only a strictly larger number counts as an update,
        /// so 42 against 42 downloads nothing.
        /// </summary>
        private readonly uint CurrentVersionNumber;
        private readonly string InstallerExeName;
        private Timer CheckForUpdateTimer;
        /// <summary>
        /// Null until an installer has been written; RunInstall and the finalizer both read it.
        /// </summary>
        private string InstallFileName;
        /// <summary>
        /// Set by RunInstall so the finalizer leaves the installer on disk.
        /// </summary>
        private bool Installing;
        /// <summary>
        /// VersionUri and InstallExeUri are overwritten by each SetUris call, so CheckForUpdate
        /// reads whichever reseller folder was set last.
        /// </summary>
        private Uri VersionUri;
        private Uri InstallExeUri;

        //---------------------------------------------------------------------------------

        /// <summary>
        /// all parameters are case-sensitive
        /// </summary>
        /// <param name="currentVersionNumber">the current version - to be compared against the contents of the CurrentVersion.txt on the server</param>
        /// <param name="versionTextFileName">the name of the file containing the version of the latest software - should always have the UTF8 'preamble' in the first 3 bytes.</param>
        /// <param name="baseFolder">the name of the app</param>
        /// <param name="installerExeName">the name of the exe to be downloaded and run if a later version has been released</param>
        /// <param name="onUpdateAvailable">you need to call RunInstall() to download and run the installer. You MUST exit your program when you get this callback. Never subscribe to this if you are OK with this app sitting there happily doing nothing.</param>
        /// <param name="resellerAccountId">'Default' or 'Pelrimex/xxxxx' - the first section if often the brand/route/category = it can be anything, it just has to relate to the accounts where software is stored (maybe easier to use a Dictionary here somewhere). It won't change version number. It'll fallback to using 'Default' if there's no corresponding reseller</param>
        /// <param name="pollingIntervalInMinutes">if >0 it'll check regularly. Default is every 60 minutes</param>
        public Updater(uint currentVersionNumber, string versionTextFileName, string baseFolder, string installerExeName, Action<Updater, uint> onUpdateAvailable,
            string resellerAccountId = DEFAULT_RESELLER, int pollingIntervalInMinutes = DEFAULT_POLLING_INTERVAL_IN_MINUTES)
        {
            // Minutes become milliseconds: the default 60 gives 3,600,000. Values above 35,791
            // minutes don't fit in an int after this, and zero or a negative value means a single
            // check.
            pollingIntervalInMinutes *= 60000;  // convert to ms

            // Only the part after the first slash names the folder: 'Pelrimex/acme' becomes
            // 'acme', and a value with no slash is used whole.
            var idx = resellerAccountId.IndexOf('/');
            if (idx >= 0)
                resellerAccountId = resellerAccountId.Substring(idx + 1);

            resellerAccountId = resellerAccountId.Capitalise();

            CurrentVersionNumber = currentVersionNumber;
            InstallerExeName = installerExeName.Trim();

            // Trailing slashes are removed because SetUris adds its own separator, so 'App/' and
            // 'App' give the same address.
            baseFolder = baseFolder.TrimEnd('/');

            void SetUris(string reseller)
            {
                var baseUri = $"{BaseUri.TrimEnd('/')}/{baseFolder}/{reseller}/";

                VersionUri = new Uri(baseUri + versionTextFileName);
                InstallExeUri = new Uri(baseUri + installerExeName);
            }

            void GoThroughCheckProcess()
            {
                SetUris(resellerAccountId);

                // CheckForUpdate returns false only when something fails before the version file
                // arrives; a reachable file with no newer version returns true and so skips the
                // Default folder.
                if (!CheckForUpdate(onUpdateAvailable))
                {
                    // no update on the reseller account, so check the Default one
                    if (resellerAccountId != DEFAULT_RESELLER)
                    {
                        SetUris(DEFAULT_RESELLER);
                        CheckForUpdate(onUpdateAvailable);

                        // if there's still no update, it's time to give up :(
                    }
                }
            }

            void DoPoll()
            {
                // The check runs through Tasks.RunVoid, and the next DoPoll is handed to it with
                // the millisecond interval from inside this one, so polling continues only while
                // the interval is positive.
                Tasks.RunVoid(() =>
                {
                    GoThroughCheckProcess();

                    // are we going to do this forever?
                    if (pollingIntervalInMinutes > 0)
                        Tasks.RunVoid(pollingIntervalInMinutes, DoPoll);
                });
            }

            // The first check starts as soon as the object is built, so onUpdateAvailable may fire
            // before the constructor's caller holds the reference; the callback also receives the
            // Updater as its first argument.
            DoPoll();
        }

        /// <summary>
        /// uses CurrentVersion.txt as the version file
        /// </summary>
        /// <param name="baseFolder">the account folder for the app</param>
        public Updater(uint currentVersionNumber, string baseFolder, string installerExeName, Action<Updater, uint> onUpdateAvailable,
            string resellerAccountId = DEFAULT_RESELLER, int pollingIntervalInMinutes = DEFAULT_POLLING_INTERVAL_IN_MINUTES)
            : this(currentVersionNumber, VERSION_FILE_NAME, baseFolder, installerExeName, onUpdateAvailable, resellerAccountId, pollingIntervalInMinutes)
        {
        }

        ~Updater()
        {
            KillTimer();

            // Without a call to RunInstall, a downloaded installer is removed when the object is
            // collected; if nothing was downloaded the name is null and nothing is deleted.
            if (!Installing && !string.IsNullOrEmpty(InstallFileName))
                File.Delete(InstallFileName);
        }

        //---------------------------------------------------------------------------------

        /// <summary>
        /// Most programs will want to exit when this is called
        /// </summary>
        public void RunInstall()
        {
            // Set before starting the process so the finalizer won't delete the file. Call only
            // after onUpdateAvailable, since InstallFileName is set just before that callback;
            // WaitForInputIdle then waits at most 10 seconds.
            Installing = true;
            Process.Start(InstallFileName)?.WaitForInputIdle(10000);
        }

        private bool CheckForUpdate(Action<Updater, uint> onUpdateAvailable)
        {
            var ok = false;

            try
            {
                var client = new HttpClient
                {
                    Timeout = new TimeSpan(0, 0, 10)      // allow extra because this runs periodically
                };

                byte[] bytes;
                using (client)
                {
                    // .Result blocks this thread until the download finishes or the 10-second
                    // timeout ends; any failure lands in the empty catch below and ok stays false.
                    bytes = client.GetByteArrayAsync(VersionUri).Result;
                }

                // ok turns true once the file arrives, before it is parsed, so an empty or
                // non-numeric file still counts as reached and stops the Default fallback.
                ok = true;

                // trim is important! We're stripping the UTF-8 'preamble' too...
                string versionStr = Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3).Trim();

                // The first three bytes are always skipped: a file holding the preamble, then '42'
                // and a line break, yields 42. A file shorter than three bytes makes GetString
                // throw into the catch.
                if (uint.TryParse(versionStr, out uint latestVersionNumber))
                {
                    if (latestVersionNumber > CurrentVersionNumber)
                    {
                        // retrieve the install.exe so we're ready to do it right away
                        var installerClient = new HttpClient
                        {
                            Timeout = new TimeSpan(0, 0, 15, 0)
                        };

                        byte[] installExeBytes;
                        using (installerClient)
                        {
                            // This client allows 15 minutes, since TimeSpan(0, 0, 15, 0) is days,
                            // hours, minutes, seconds.
                            installExeBytes = installerClient.GetByteArrayAsync(InstallExeUri).Result;
                        }

                        // these files can accumulate - it's useful to see which versions were downloaded
                        var downloadsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), UPDATES_FOLDER);       // .Personal is the My Documents folder on Windows

                        // CreateDirectory works whether or not the folder already exists.
                        Directory.CreateDirectory(downloadsFolder);

                        InstallFileName = Path.Combine(downloadsFolder, InstallerExeName);
                        // Any earlier file of the same name is removed first; files with other
                        // names stay.
                        File.Delete(InstallFileName);
                        File.WriteAllBytes(InstallFileName, installExeBytes);

                        // The callback runs on the same thread as the check, after the installer
                        // is on disk, so RunInstall can start it immediately.
                        onUpdateAvailable(this, latestVersionNumber);
                    }
                }
            }
            catch
            {
            }

            return ok;
        }

        private void KillTimer()
        {
            if (CheckForUpdateTimer != null)
            {
                lock (CheckForUpdateTimer)
                {
                    // The field is cleared inside the lock before the timer is stopped and
                    // disposed, so a later KillTimer call sees null and does nothing.
                    var timer = CheckForUpdateTimer;
                    CheckForUpdateTimer = null;

                    timer.Stop();
                    timer.Dispose();
                }
            }
        }
    }
}
