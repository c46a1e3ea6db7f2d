/*
 * Lets a string or an exception log itself. The caller attributes fill in the calling member, line
 * and file at each call site, and both methods pass them on unchanged to Logging.WriteLogLine.
 */
using System;
using System.Runtime.CompilerServices;

namespace Utils.Windows
{
	/// <summary>
	/// The extension forms of Logging.WriteLogLine: "text".WriteLogLine() and exception.WriteLogLine().
	/// </summary>
	public static class LoggingExtensions
	{
		public static void WriteLogLine(this string message,
			[CallerMemberName] string memberName = "",
			[CallerLineNumber] int sourceLineNumber = 0,
			[CallerFilePath] string sourceFilePath = "") => Logging.WriteLogLine(message, memberName, sourceLineNumber, sourceFilePath);

		public static void WriteLogLine(this Exception e,
			[CallerMemberName] string memberName = "",
			[CallerLineNumber] int sourceLineNumber = 0,
			[CallerFilePath] string sourceFilePath = "") => Logging.WriteLogLine(e, memberName, sourceLineNumber, sourceFilePath);
	}
}
