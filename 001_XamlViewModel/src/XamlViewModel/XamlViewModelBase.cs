/*
 * Stores view-model settings as text files under the local application data folder, in ProductName
 * and SettingsFolder, with one file per concrete type. OnSetSaveFunctions discards the delegates
 * it receives and gives the base class this class's own reader and writer. Read and write errors
 * are swallowed.
 */
using CommandViewModel;
using System;
using Utils;
using System.Windows;
using System.Collections.Concurrent;
using System.IO;

namespace XamlViewModel {
	public abstract class XamlViewModelBase: ACommandViewModelBase {
		protected const string SETTINGS_FILE_EXTENSION = "Settings";
		protected abstract string ProductName { get; }
		string BaseFolder = "";
		protected string SettingsFolder = "";
		protected string MakeFileName(Type type) {
			var AppSettings = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			// TrimEnd drops the trailing separator when SettingsFolder is empty, so the path ends
			// at the product folder.
			BaseFolder = (AppSettings + "\\" + ProductName + "\\" + SettingsFolder).TrimEnd('\\');
			if (!Directory.Exists(BaseFolder))
				Directory.CreateDirectory(BaseFolder);
			// A type named Foo maps to Foo.Settings in that folder.
			return BaseFolder + "\\" + type.Name + "." + SETTINGS_FILE_EXTENSION;
		}
		/// <summary>
		/// GetType returns the runtime type, so each derived view model gets its own file.
		/// </summary>
		protected string MakeFileName() => MakeFileName(GetType());
		protected override void OnSetSaveFunctions(Func<string?>? onLoadData, Action<string?>? onSaveData) {
			base.OnSetSaveFunctions(GetSettings, SaveSettings);
		}

		#region Constructor
		protected XamlViewModelBase(Func<string> onLoadData, Action<string> onSaveData): base(onLoadData, onSaveData) {
		}
		protected XamlViewModelBase(Func<string?>? onLoadData, Action<string?>? onSaveData, Action? onStateChanged): base(onLoadData, onSaveData, onStateChanged) {
		}

		protected XamlViewModelBase(): this(null, null) {
		}
		#endregion

		private void SaveSettings(string? jsonSettings) {
			// Null or empty text writes nothing, so the previous file stays.
			if (jsonSettings.IsNotNullOrEmpty()) {
				try {
					File.WriteAllText(MakeFileName(), jsonSettings);
				} catch {
				}
			}
		}

		private string GetSettings() {
			try {
				return File.ReadAllText(MakeFileName());
			} catch {
				// A missing or unreadable file loads as an empty string.
				return "";
			}
		}
	}
}
