using System;
using System.IO;

using System.Collections;
using System.Collections.Generic;

using System.Text;

namespace Utils.Csv
{
	public partial class Csv : IEnumerable
	{
		/// <summary>
		/// Create a new, empty, CSV
		/// </summary>
		public Csv() { }

		/// <summary>
		///  Create a new CSV using the passed byte array as source, translating the first into Unicode Strings
		/// </summary>
		public Csv( byte[] bytes ) : this( bytes.ToUnicodeString() ) { }

		/// <summary>
		///  Create a new CSV using the passed string Data as source, trimming any trailing \r\n
		/// </summary>
		public Csv( string csvData )
		{
			// Trailing line breaks are trimmed first so the final split yields no empty last row.
			var b = new StringBuilder( csvData.TrimEnd( '\r', '\n' ) );
			
			//resolve any issues w/ EOL
			b.Replace( "\r\n", "\n" );
			// Lone carriage returns are dropped, so only '\n' separates rows from here on.
			b.Replace( "\r", "" );

			//Check for empty quoted cells -> ones we can't catch with the COMMA_IN_QUOTE
			b.Replace( ",\"\",", ",," );
			// An empty quoted cell after a comma at the end of a line collapses to nothing before the
			// quote scan runs.
			b.Replace( ",\"\"\n", ",\n" );

			int Length = b.Length;

			var blank = new StringBuilder();

			// Positions in blank of the line breaks that lie outside quotes
			var breaks = new List<int>();

			// Quote state is not reset at line ends, so a quoted cell may span several lines.
			bool InQuote = false;

			//go through the string, pickup any ',' inside quotes and tokenise them
			for( int ndx = 0; ndx < Length; ndx++ )
			{
				char c = b[ ndx ];

				//check if we are swapping quote state
				if( c == '"' )
				{
					//if we are currently IN a quote, we need to check for a double quote ("")
					if( InQuote )
					{
						int nx = ndx + 1;
						// At the end of the data a closing quote is treated as followed by a line
						// break, which ends the quote.
						char next = nx < Length ? b[ nx ] : '\n';

						if( next == '"' )
						{
							blank.Append( next );
							// A doubled quote inside a quote keeps one '"' and skips the second,
							// e.g. "a""b" becomes a"b.
							ndx = nx;
						}
						else InQuote = false;
					}
					else InQuote = true;
				}
				else
				{
					// Commas inside quotes become a private token so the next replace turns only
					// real separators into the COMMA token.
					if( ( c == ',' ) & InQuote ) c = (char)TOKENS.COMMA_IN_QUOTE;
					if( ( c == '\n' ) & !InQuote ) breaks.Add( blank.Length );
					blank.Append( c );
				}
			}

			//then replace any ',' with a token
			blank.Replace( ',', (char)TOKENS.COMMA );

			//Replace any tokenised commas with real commas
			blank.Replace( (char)TOKENS.COMMA_IN_QUOTE, ',' );

			//prepare 
			string text = blank.ToString().TrimEnd();
			var rowList = new List<string>();
			int start = 0;
			foreach( int brk in breaks )
			{
				if( brk >= text.Length ) break;
				rowList.Add( text.Substring( start, brk - start ) );
				start = brk + 1;
			}
			rowList.Add( text.Substring( start ) );
			string[] rows = rowList.ToArray();

			// Row keys are the line positions 0..n-1; a blank input still produces one row holding
			// one empty cell.
			_Rows = new Rows();

			Length = rows.Length;

			for( int ndx = 0; ndx < Length; ndx++ ) _Rows.AddRow( ndx, rows[ ndx ] );
		}

		/// <summary>
		///  Create a new CSV using the passed string Stream as source
		/// </summary>
		public Csv( Stream csvData ) : this( StreamToString( csvData ) ) { }
	
		/// <summary>
		/// Dump the stream into an unicode (UTF8) string
		/// </summary>
		protected static string StreamToString( Stream stream )
		{
			//pickup the length of the stream
			long length = stream.Length;

			if( length > 0 )
			{
				// The whole stream is read in one Read call, and the length is cast to int, so
				// this only suits streams under 2 GB.
				byte[] data = new byte[ length ];

				stream.Position = 0;
				stream.Read( data, 0, (int)length );
				return data.ToUnicodeString();
			}
			else return "";
		}
	}
}
