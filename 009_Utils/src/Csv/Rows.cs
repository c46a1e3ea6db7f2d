using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Utils.Csv
{
	/// <summary>
	/// Implementation of an ordered dictionary of Type ( int, Row )
	/// </summary>
	public class Rows : OrderedDictionary<int, Row>
	{
		/// <summary>
		/// Return the maximum number of columns in this file
		/// </summary>
		internal int Columns
		{
			get
			{
				int max = 0;

				foreach( var blank in this )
				{
					max = Math.Max( blank.CellCount, max );
				}

				return max;
			}
		}

		/// <summary>
		///  returns a stringified version of the entire file
		/// </summary>
		internal string AsFileString
		{
			get
			{
				var b = new StringBuilder();
				// Every row is padded to the widest row, so the output is rectangular.
				int c = Columns;

				foreach( var blank in this )
				{
					string data = blank.AsFileString( c ) + "\r\n";
					b.Append( data );
				}

				return b.ToString();
			}
		}

		/// <summary>
		/// Append a new row and return it's index
		/// </summary>
		public int AppendRow()
		{
			int ndx = Count;
			while( ContainsKey( ndx ) ) ndx++;
 
			AddRow( ndx, new Row() );

			return ndx;
		}

		/// <summary>
		/// Give each row the index of its place in the file
		/// </summary>
		internal void Renumber()
		{
			Dict.Clear();
			for( int ndx = 0; ndx < Count; ndx++ ) Dict.Add( ndx, ( (List<Row>)this )[ ndx ] );
		}

		/// <summary>
		/// Add a row at the index provided
		/// </summary>
		internal void AddRow( int ndx, Row row )
		{
			// An existing key is replaced in place, keeping its list position.
			if( ContainsKey( ndx ) ) this[ ndx ] = row;
			else Add( ndx, row );
		}

		/// <summary>
		/// Add a row using internal delimiters
		/// </summary>
		internal void AddRow( int ndx, string row )
		{
			// Splits only on the COMMA token, so commas restored from inside quotes stay in the
			// cell.
			var split = row.Split( (char)Csv.TOKENS.COMMA );

			var newRow = new Row();
			newRow.AddRange( split.Select( cellContent => new Cell { AsString = cellContent } ) );

			AddRow( ndx, newRow );
		}
	}
}
