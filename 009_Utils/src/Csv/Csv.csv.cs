using System;
using System.IO;

using System.Collections;
using System.Collections.Generic;

using System.Linq;
using System.Text;

namespace Utils.Csv
{
	public partial class Csv
	{
		/// <summary>
		/// Remove the row from the Csv; the rows after it move up one index
		/// </summary>
		public void RemoveAt( int ndx )
		{
			_Rows.RemoveAt( ndx );
			_Rows.Renumber();
		}

		/// <summary>
		/// Append a new Row and return the row index
		/// </summary>
		public int AppendRow() => _Rows.AppendRow();

		/// <summary>
		/// Sort the Csv rows according to the passed func
		/// </summary>
		public void Sort( Comparison<Row> func )
		{
			_Rows.Sort( func );
			_Rows.Renumber();
		}

		/// <summary>
		/// Dump the Csv as a csv formatted string
		/// </summary>
		public string ToString( char separator ) => _Rows.AsFileString.Replace( (char)TOKENS.COMMA, separator );

		/// <summary>
		/// Dump the Csv as a csv formatted string using default ( ',' ) as seperator
		/// </summary>
		public override string ToString() => ToString( ',' );

		/// <summary>
		/// Returns a Csv constructed from passed Csv string data
		/// </summary>
		public static Csv Read( string csvData ) => new Csv( csvData );

		/// <summary>
		/// Returns a Csv constructed from passed Csv streamed data
		/// </summary>
		public static Csv Read( Stream csvData ) => new Csv( csvData );

		/// <summary>
		/// Returns a Csv constructed from the Csv file data from the fileName provided
		/// </summary>
		public static Csv ReadFromFile( string fileName )
		{
			// FileShare.None makes the open fail while another handle has the file open.
			using( var fs = new FileStream( fileName, FileMode.Open, FileAccess.Read, FileShare.None ) ) { return new Csv( fs ); }
		}

		/// <summary>
		/// Writes the Csv data to the passed stream using the optional encoding or UTF8 as default
		/// </summary>
		public static void Write( Csv csvData, Stream stream, Encoding encoding = null )
		{
			if( encoding is null ) encoding = Encoding.UTF8;

			// Disposing the writer flushes the text and also closes the passed stream.
			using( var sw = new StreamWriter( stream, encoding ) )
			{
				// Writing starts at position 0 but the stream is not truncated, so an older,
				// longer content would leave a tail behind.
				stream.Position = 0;

				string data = csvData.ToString();

				sw.Write( data );
			}
		}

		//dumps the data to a file using the default behaviour
		public static void WriteToFile( Csv csvData, string fileName, Encoding encoding = null )
		{
			using( var fs = new FileStream( fileName, FileMode.Create, FileAccess.Write, FileShare.None ) )
			{
				Write( csvData, fs, encoding );
				fs.Close();
			}
		}

		/// <summary>
		/// Returns true if none of the cells in the row contain any non-whitespace text
		/// </summary>
		public bool IsRowBlank( int ndx )
		{
			Row row = this[ ndx ];

			foreach( var cell in row )
			{
				// Any single cell with visible text makes the row non-blank.
				if( cell.AsString.IsNotNullOrWhiteSpace() ) return false;
			}

			return true;
		}

		/// <summary>
		/// Works backwards from the end of the file removing empty rows
		/// </summary>
		public Csv TrimEnd()
		{
			int ndx = RowCount;

			// Rows are removed from the end, so the indexes still to be checked stay valid.
			while( --ndx >=0 )
			{
				// Stops at the first non-blank row from the end; blank rows higher up stay.
				if( !IsRowBlank( ndx ) ) 
				{ 
					//we've come to an end
					break; 
				} 
				else
				{
					//remove the row
					RemoveAt( ndx );
				}
			}

			return this;
		}

		/// <summary>
		/// Type protected access to the Rows indexor
		/// </summary>
		public Row this[ int ndx ] => _Rows[ ndx ];

		/// <summary>
		/// Provide an Enumerator of Rows
		/// </summary>
		public IEnumerator GetEnumerator() => _Rows.GetEnumerator();
	}
}
