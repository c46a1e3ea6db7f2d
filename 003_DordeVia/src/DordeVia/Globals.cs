/*
 * Holds the app-wide static state and helpers that the WPF client shares. The Language and
 * Terminology setters swap XAML resource dictionaries in
 * Application.Current.Resources.MergedDictionaries. Each dictionary they merge is tagged with a
 * marker key, so the next change can find and remove it. The Dictionary helpers read strings,
 * colours and brushes from those resources and fall back to defaults instead of throwing.
 * StartPing runs a two-second timer that pings the remote service, keeps a running latency average
 * and raises OnPing, whose handler turns each styled window's title bar into a flashing offline
 * banner on a drop and restores it on recovery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using AzureRemoteService;

using EvveRen.Window;


using Utils.Windows;
using System.Collections.ObjectModel;
using Utils;
using Application = System.Windows.Application;
using System.Windows.Controls;

using ViewModels.MainWindow;

namespace DordeVia
{
	internal static class Globals
	{
		#region Current version
		public class CurrentVersion
		{
			public const uint UPDATE_VERSION = 427; 
		}
		#endregion

		#region Language and Terminology
		/// <summary>
		/// Marker key added with value 0 to each merged language dictionary; any merged dictionary
		/// that holds it counts as the current language override and is removed on the next change.
		/// </summary>
		private const string LANGUAGE_OVERRIDE = "~~~LANGUAGE_OVERRIDE~~~";
		internal const string LANGUAGE_BASE = "Resources/Dictionaries/Languages";

		/// <summary>
		/// Describes one override set: BasePath is the folder under the language or terminology
		/// base, and each Dictionaries entry is a XAML file name appended to that folder.
		/// </summary>
		internal class DictPath
		{
			internal string BasePath;
			internal List<string> Dictionaries;
		}

		/// <summary>
		/// AUSTRALIAN resolves to "Resources/Dictionaries/Languages/Australian/_General.xaml".
		/// </summary>
		private static readonly Dictionary<MainWindowModel.LANGUAGE, DictPath> LanguageDictionary = new Dictionary<MainWindowModel.LANGUAGE, DictPath>
																									 {
																										 [MainWindowModel.LANGUAGE.DEFAULT] = new DictPath { BasePath = "", Dictionaries = new List<string>() },
																										 [MainWindowModel.LANGUAGE.AUSTRALIAN] = new DictPath { BasePath = "Australian", Dictionaries = new List<string> { "_General.xaml" } },
																										 [MainWindowModel.LANGUAGE.CANADIAN] = new DictPath { BasePath = "Canadian", Dictionaries = new List<string> { "_General.xaml" } },
																										 [MainWindowModel.LANGUAGE.US] = new DictPath { BasePath = "Us", Dictionaries = new List<string> { "_General.xaml" } }
																									 };

		private static MainWindowModel.LANGUAGE _Language;

		public static MainWindowModel.LANGUAGE Language
		{
			get => _Language;

			// The value is stored first, so Language reports an unmapped value even though no
			// resources change for it. For a mapped value the old override is removed and, unless
			// the value is DEFAULT, each listed file is merged and marked, so DEFAULT just leaves
			// the base resources in force. Example: US gives
			// "Resources/Dictionaries/Languages/Us/" plus "_General.xaml".
			set
			{
				_Language = value;

				if (LanguageDictionary.TryGetValue(value, out DictPath dictPath))
				{
					string path = $"{LANGUAGE_BASE}/{dictPath.BasePath}/";

					// Removing before merging keeps at most one set of language overrides merged
					// through this setter.
					Dictionaries.RemoveResourceDictionaryContainingKey(LANGUAGE_OVERRIDE);

					if (value != MainWindowModel.LANGUAGE.DEFAULT) foreach (string dict in dictPath.Dictionaries) Dictionaries.MergedResourceDictionary($"{path}{dict}").Add(LANGUAGE_OVERRIDE, 0);
				}
			}
		}

		public static class Dictionaries
		{
			/// <summary>
			/// Appends the dictionary so it sits last among the merged dictionaries, where WPF
			/// lookup gives it precedence over earlier ones; it is returned so callers can add the
			/// marker key to it.
			/// </summary>
			public static ResourceDictionary MergedResourceDictionary(Collection<ResourceDictionary> resourceDictionaries, string dictionaryXaml)
			{
				ResourceDictionary result = new ResourceDictionary
											{
												Source = new Uri(dictionaryXaml, UriKind.Relative)
											};

				resourceDictionaries.Add(result);

				return result;
			}

			/// <summary>
			/// Shallow copy: the new collection holds the same ResourceDictionary instances, so
			/// edits to them show through both collections.
			/// </summary>
			public static Collection<ResourceDictionary> CloneMergedResourceDictionary(Collection<ResourceDictionary> mergedResourceDictionary)
			{
				Collection<ResourceDictionary> result = new Collection<ResourceDictionary>();

				foreach (ResourceDictionary resourceDictionary in mergedResourceDictionary)
					result.Add(resourceDictionary);

				return result;
			}

			public static Collection<ResourceDictionary> RemoveResourceDictionaryContainingKey(Collection<ResourceDictionary> mergedResourceDictionary, string key)
			{
				// Walks from the end so a removal does not shift the indexes still to be visited;
				// every dictionary holding the key is removed, not just the first.
				int i = mergedResourceDictionary.Count;

				while (--i >= 0)
				{
					ResourceDictionary dictionary = mergedResourceDictionary[i];

					if (dictionary.Contains(key)) mergedResourceDictionary.Remove(dictionary);
				}

				return mergedResourceDictionary;
			}

			/// <summary>
			/// These two overloads apply the helpers above to the application's own merged
			/// dictionaries.
			/// </summary>
			public static Collection<ResourceDictionary> RemoveResourceDictionaryContainingKey(string key) => RemoveResourceDictionaryContainingKey(Application.Current.Resources.MergedDictionaries, key);

			public static ResourceDictionary MergedResourceDictionary(string dictionaryXaml) => MergedResourceDictionary(Application.Current.Resources.MergedDictionaries, dictionaryXaml);
		}


		public static class Terminologies
		{
			internal const string TERMINOLOGY_BASE = "Resources/Dictionaries/Terminologies";
			/// <summary>
			/// Marker key that plays the same role as LANGUAGE_OVERRIDE, but for terminology
			/// dictionaries.
			/// </summary>
			private const string TERMINOLOGY_OVERRIDE = "~~~TERMINOLOGY_OVERRIDE~~~";

			public const string LANVARIA = "LANVARIA";

			/// <summary>
			/// Builds a new instance on each read. With an empty list, choosing LANVARIA merges nothing
			/// but still removes the previous terminology override.
			/// </summary>
			public static DictPath LanvariaTerminology => new DictPath { BasePath = "Lanvaria", Dictionaries = new List<string>() };

			private static string _Terminology;

			/// <summary>
			/// Only AUSTRALIAN has terminologies. Keys are compared after upper-casing, so "lanvaria" matches
			/// LANVARIA.
			/// </summary>
			private static readonly Dictionary<MainWindowModel.LANGUAGE, Dictionary<string, DictPath>> TerminologyDictionary = new Dictionary<MainWindowModel.LANGUAGE, Dictionary<string, DictPath>>
																															   {
																																   [MainWindowModel.LANGUAGE.AUSTRALIAN] = new Dictionary<string, DictPath> { { LANVARIA, LanvariaTerminology } },
																															   };

			public static string Terminology
			{
				get => _Terminology;

				// The name is upper-cased and stored even when no mapping exists. The lookup uses
				// the current Language, so a terminology has to be set after the language, and
				// changing Language later neither removes nor reapplies it. A blank name, or an
				// unmapped language or name, leaves the merged override as it was. Example: with
				// AUSTRALIAN, "lanvaria" finds the Lanvaria entry, removes the old override and
				// merges nothing.
				set
				{
					value =  value?.ToUpper();

					_Terminology = value;

					if (!value.IsNullOrWhiteSpace())
					{
						if (TerminologyDictionary.TryGetValue(Language, out Dictionary<string, DictPath> terminologies))
						{
							if (terminologies.TryGetValue(value, out DictPath dictPath))
							{
								string path = $"{TERMINOLOGY_BASE}/{dictPath.BasePath}/";

								Dictionaries.RemoveResourceDictionaryContainingKey(TERMINOLOGY_OVERRIDE);

								foreach (string dict in dictPath.Dictionaries) Dictionaries.MergedResourceDictionary($"{path}{dict}").Add(TERMINOLOGY_OVERRIDE, 0);
							}
						}
					}
				}
			}
		}
		#endregion

		#region Dialogs
		public static class Dialogs
		{
			/// <summary>
			/// With isKey true, text is treated as a resource key and replaced by its string, or
			/// kept as is when the key is missing; the main window and text go to the confirm view,
			/// and the result of its ShowDialog is returned.
			/// </summary>
			public static bool Confirm(string text, bool isKey = true)
			{
				if (isKey) text = Dictionary.AsString(text);

				return new ViewModels.Dialogues.Confirm(Application.Current.MainWindow, text).ShowDialog();
			}
		}
		#endregion

		#region Dictionary
		internal static class Dictionary
		{
			/// <summary>
			/// Writes into the application resources; any exception is printed to the console and
			/// swallowed, so callers get no sign of failure.
			/// </summary>
			private static void SetResource(string key, object value)
			{
				try
				{
					Application.Current.Resources[key] = value;
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
				}
			}

			/// <summary>
			/// FindResource throws on a missing key; that case and a non-string value both return
			/// the key itself, so an untranslated key appears as its own name.
			/// </summary>
			internal static string AsString(string key)
			{
				try
				{
					if (Application.Current.FindResource(key) is string text) return text;
				}
				catch
				{ /* silent */ }

				return key;
			}

			/// <summary>
			/// Falls back to an empty array when the key is missing or its value is not a string
			/// array.
			/// </summary>
			internal static string[] AsStringArray(string key)
			{
				try
				{
					if (Application.Current.FindResource(key) is string[] strings) return strings;
				}
				catch
				{ /* silent */ }

				return Array.Empty<string>();
			}

			/// <summary>
			/// The cast throws on a value that is not a Color, so both a missing key and a wrong
			/// type give Red.
			/// </summary>
			internal static System.Windows.Media.Color AsColor(string key)
			{
				try
				{
					return (System.Windows.Media.Color)Application.Current.FindResource(key);
				}
				catch
				{
					return System.Windows.Media.Colors.Red;
				}
			}

			/// <summary>
			/// Marshals the write to the main window's dispatcher; when MainWindow.Instance or its
			/// Dispatcher is null, nothing is written.
			/// </summary>
			internal static void SetColor(string key, System.Windows.Media.Color color)
			{
				MainWindow.Instance?.Dispatcher?.Invoke(() => { SetResource(key, new System.Windows.Media.Color { A = color.A, R = color.R, G = color.G, B = color.B }); });
			}

			/// <summary>
			/// Reads the colour on the calling thread, then stores a newly built SolidColorBrush on
			/// the dispatcher, so the resource is never the caller's own brush object.
			/// </summary>
			internal static void SetSolidBrush(string key, System.Windows.Media.SolidColorBrush value)
			{
				System.Windows.Media.Color Color = value.Color;

				MainWindow.Instance?.Dispatcher?.Invoke(() => { SetResource(key, new System.Windows.Media.SolidColorBrush(new System.Windows.Media.Color { A = Color.A, R = Color.R, G = Color.G, B = Color.B })); });
			}

			/// <summary>
			/// Falls back to a red brush when the key is missing or its value is not a
			/// SolidColorBrush.
			/// </summary>
			internal static System.Windows.Media.SolidColorBrush AsSolidColorBrush(string key)
			{
				try
				{
					if (Application.Current.FindResource(key) is System.Windows.Media.SolidColorBrush brush) return brush;
				}
				catch
				{ /* silent */ }

				return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
			}
		}
		#endregion

		#region Azure
		public static class Azure
		{
			public static class Ping
			{
				/// <summary>
				/// Arguments are whether the last ping succeeded, its round trip in ms (0 when
				/// offline) and the running average.
				/// </summary>
				public delegate void PingEvent(bool online, long milliseconds, long averageMilliseconds);

				public static event PingEvent OnPing;

				public const int PING_INTERVAL_IN_SECONDS = 2;

				public const int OFFLINE_FLASH_INTERVAL_IN_MS = 500;

				/// <summary>
				/// Interval is 2 s (PING_INTERVAL_IN_SECONDS × 1000 ms). System.Timers.Timer raises
				/// Elapsed on a thread-pool thread, which is why the handlers call
				/// Dispatcher.Invoke.
				/// </summary>
				private static readonly System.Timers.Timer PingTimer = new System.Timers.Timer(PING_INTERVAL_IN_SECONDS * 1000);

				/// <summary>
				/// Starts true, so the first offline ping shows the banner while an online first
				/// ping does nothing.
				/// </summary>
				private static bool PrevOnline = true;

				private static System.Timers.Timer FlashTimer;

				private static System.Windows.Media.SolidColorBrush OffLineBrush;
				private static System.Windows.Media.SolidColorBrush OfflineForegroundBrush;
				private static string OffLineText;

				/// <summary>
				/// Stored in a window's Tag while offline: the original Tag, title and brushes to
				/// restore, plus the styled window found inside it.
				/// </summary>
				internal class SaveWindowData
				{
					internal object Tag;
					internal object Title;

					internal System.Windows.Media.Brush TitleBrush;
					internal System.Windows.Media.Brush IconsBrush;

					internal UniversalFormsStyleWindow Window;

					/// <summary>
					/// Starts true, so the first flash tick flips it to false and paints the
					/// offline brush.
					/// </summary>
					internal bool WasErrorColour = true;
				}

				/// <summary>
				/// Reads the offline brushes and text from the application resources, subscribes
				/// the banner handler and only then starts the timer, so the first tick already has
				/// a subscriber.
				/// </summary>
				public static void StartPing()
				{
					OffLineBrush = (System.Windows.Media.SolidColorBrush)(Application.Current.FindResource("OfflineBrush") ?? System.Windows.Media.Brushes.Red);

					OfflineForegroundBrush = (System.Windows.Media.SolidColorBrush)(Application.Current.FindResource("OfflineForegroundBrush") ?? System.Windows.Media.Brushes.White);

					OffLineText = (string)Application.Current.FindResource("Offline");

					OnPing += (online, _, _1) =>
							  {
								  // Acts only when the state changes, so repeated offline pings do
								  // not create more timers or save windows twice.
								  if (online != PrevOnline)
								  {
									  PrevOnline = online;

									  Application.Current.Dispatcher.Invoke(() =>
																			{
																				// OfType is deferred, so every enumeration,
																				// including each flash tick, sees the windows open
																				// at that moment; windows opened after the drop
																				// carry no SaveWindowData and are skipped.
																				IEnumerable<Window> Windows = Application.Current.Windows.OfType<Window>();

																				if (!online)
																				{
																					foreach (Window window in Windows)
																					{
																						if (EvveRen.Utils.TreeHelper.FindChild<UniversalFormsStyleWindow>(window) is UniversalFormsStyleWindow { } aWindow)
																						{
																							// The original values go into Tag before the title
																							// is overwritten, so the online branch can put them
																							// back.
																							window.Tag = new SaveWindowData
																										 {
																											 Tag = window.Tag,
																											 Title = aWindow.TitleBarContent,
																											 TitleBrush = aWindow.TitleBarBackground,
																											 IconsBrush = aWindow.SystemIconsBackground,
																											 Window = aWindow
																										 };

																							aWindow.TitleBarContent = new Label
																													  {
																														  Content = OffLineText,
																														  Foreground = OfflineForegroundBrush,
																														  Background = System.Windows.Media.Brushes.Transparent,
																														  FontWeight = System.Windows.FontWeights.Bold
																													  };
																						}
																					}

																					// Every 500 ms, each saved window alternates between
																					// its own brushes and the offline brush.
																					FlashTimer = new System.Timers.Timer(OFFLINE_FLASH_INTERVAL_IN_MS);

																					FlashTimer.Elapsed += (_, _) =>
																										  {
																											  Application.Current.Dispatcher?.Invoke(() =>
																																					 {
																																						 foreach (Window window in Windows)
																																						 {
																																							 if (window.Tag is SaveWindowData { Window: not null } swd)
																																							 {
																																								 swd.WasErrorColour = !swd.WasErrorColour;

																																								 if (swd.WasErrorColour)
																																								 {
																																									 swd.Window.TitleBarBackground = swd.TitleBrush;
																																									 swd.Window.SystemIconsBackground = swd.IconsBrush;
																																								 }
																																								 else
																																								 {
																																									 swd.Window.TitleBarBackground = OffLineBrush;
																																									 swd.Window.SystemIconsBackground = OffLineBrush;
																																								 }
																																							 }
																																						 }
																																					 });
																										  };

																					FlashTimer.Start();
																				}
																				else
																				{
																					// Stops and disposes the flash timer, then restores
																					// each window's original Tag, title and brushes.
																					if (FlashTimer != null)
																					{
																						FlashTimer.Stop();
																						FlashTimer.Dispose();
																						FlashTimer = null;
																					}

																					foreach (Window window in Windows)
																					{
																						if (window.Tag is SaveWindowData { Window: not null } swd)
																						{
																							window.Tag = swd.Tag;
																							swd.Window.TitleBarBackground = swd.TitleBrush;
																							swd.Window.TitleBarContent = swd.Title;
																							swd.Window.SystemIconsBackground = swd.IconsBrush;
																						}
																					}
																				}
																			});
								  }
							  };

					// Times the request with a stopwatch; only a reply of exactly "OK" counts as
					// online, and any exception is logged and counted as offline.
					PingTimer.Elapsed += async (_, e) =>
										 {
											 long milliseconds = 0;

											 bool online;

											 try
											 {
												 System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

												 stopwatch.Start();
												 string isAlive = await AzureRemoteService.Azure.Client.RequestPing();

												 stopwatch.Stop();

												 online = isAlive == "OK";

												 if (online)
												 {
													 milliseconds = stopwatch.ElapsedMilliseconds;

													 // Moves halfway toward each new sample, so recent
													 // pings weigh most: from 0, a 100 ms ping gives 50
													 // and a second 100 ms ping gives 75. Offline pings
													 // leave the average unchanged.
													 AverageMilliseconds = (AverageMilliseconds + milliseconds) / 2;
												 }
											 }
											 catch (Exception exception)
											 {
												 Logging.WriteLogLine($"Ping:\r\n{exception}");
												 online = false;
											 }

											 // StartPing subscribes its handler before starting
											 // the timer, so OnPing is not null here.
											 OnPing.Invoke(online, milliseconds, AverageMilliseconds);
										 };

					PingTimer.Start();
				}

				private static long AverageMilliseconds;
			}
		}
		#endregion

		#region Login
		public static class Login
		{
			/// <summary>
			/// Set during type initialisation and reset each time SignedIn becomes true; setting
			/// false leaves it as is, so AmountOfTimeLoggedIn keeps counting from the last sign-in.
			/// </summary>
			private static System.DateTime SignedInTime = System.DateTime.Now;

			public static bool _SignedIn;

			public static bool SignedIn
			{
				get => _SignedIn;

				set
				{
					_SignedIn = value;

					if (value) SignedInTime = System.DateTime.Now;
				}
			}

			public static TimeSpan AmountOfTimeLoggedIn => System.DateTime.Now - SignedInTime;

			public static string Account;

			public static string UserName;
		}
		#endregion
	}
}
