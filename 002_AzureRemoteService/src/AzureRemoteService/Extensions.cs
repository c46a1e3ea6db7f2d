using System;

namespace AzureRemoteService
{
	/// <summary>
	/// Extension helpers for carrier account names, which may arrive as bare ids or as file paths.
	/// </summary>
	public static class Extensions
	{
		public const string DEBUG_PREFIX = "Test";

		/// <summary>
		/// Should this carrier should only communicate with debugging servers?
		/// </summary>
		public static bool IsDebug(this string account)
		{
			// Chop of path first - just in case called on paths...
			int I = Math.Max(account.LastIndexOf('/'), account.LastIndexOf('\\'));	// If there is a path, remove it
			// Either separator counts, so "dir\\TestCarrier" and "dir/TestCarrier" both reduce to
			// the final segment.
			if (I >= 0) account = account.Substring(I + 1);
			// Prefix or suffix, case-insensitive: "TestCo" and "CoTEST" both match.
			return account.StartsWith(DEBUG_PREFIX, StringComparison.OrdinalIgnoreCase) || account.EndsWith(DEBUG_PREFIX, StringComparison.OrdinalIgnoreCase);
		}
	}
}
