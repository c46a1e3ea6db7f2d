using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Utils.Csv
{
	public class Row : List<Cell>
	{
		internal int CellCount => Count;

		/// <summary>
		/// Returns the stringified contents of each cell delimited by the csv delimiter ( converted from an internal delimiter to csv delimiter on dump )
		/// </summary>
		internal string AsFileString( int totalColumns )
		{
			int ndx, nx;

			bool First = true;

			var b = new StringBuilder();

			// Cells are joined with the COMMA token; the caller turns it into the chosen
			// separator.
			for( ndx = 0, nx = Count; ndx < nx; ndx++ )
			{
				if( First )
				{
					First = false;
				}
				else b.Append( (char)Csv.TOKENS.COMMA );

				b.Append( this[ ndx ].AsFileString );
			}

			while( ndx++ < totalColumns ) b.Append( (char)Csv.TOKENS.COMMA );

			return b.ToString();
		}

		
		/// <summary>
		///  Overload indexor with automatic adding of cells
		/// </summary>
		public new Cell this[ int index ]
		{
			get 
			{
				// Reading past the end grows the row with empty cells, so a read can change Count.
				AddCells( index );
				return base[ index ];
			}
			set
			{
				AddCells( index );
				base[ index ] = value;
			}
		}

		private void AddCells( int index )
		{
			for( int ndx = Count; ndx <= index; ndx++ ) Add( new Cell() );
		}
	}
}
