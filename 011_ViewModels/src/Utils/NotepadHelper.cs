/*
 * Shows text in Notepad by writing it, with a title line first when one is given, to a new
 * temporary file that is deleted once Notepad exits.
 */
namespace Utils {
	public static class NotepadHelper {
		public static void ShowMessage(string message = "", string title = "") {
			string TempFile = System.IO.Path.GetTempFileName();

			if (!string.IsNullOrEmpty(title))
				message = "Title: " + title + System.Environment.NewLine + System.Environment.NewLine + message;
            System.IO.File.WriteAllText(TempFile, message);

			// EnableRaisingEvents has to be true or Exited never fires and the temporary file is
			// left behind.
			System.Diagnostics.Process Process = new System.Diagnostics.Process() {
  					StartInfo = new System.Diagnostics.ProcessStartInfo("notepad.exe", TempFile),
					EnableRaisingEvents = true
				};

			// Delete the file after it has been closed in Notepad
			Process.Exited += (_, _) => System.IO.File.Delete(TempFile);

			// Display the text
			Process.Start();
		}
    }
}
