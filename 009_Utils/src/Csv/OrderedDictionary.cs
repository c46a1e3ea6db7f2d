using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils.Csv
{
	/// <summary>
	/// A class which manages an Indexed List together with a Hashed Dictionary
	/// </summary>
	public class OrderedDictionary<TIndex, TData> : List<TData> where TData : new()
	{
		/// <summary>
		/// Add an entry to both the Indexed List and the Hashed Dictionary
		/// </summary>
		public void Add( TIndex index, TData data )
		{
			base.Add( data );

			// Dictionary.Add throws on a duplicate key, after the item has already gone into the
			// list.
			Dict.Add( index, data );
		}
		protected readonly Dictionary<TIndex, TData> Dict = new Dictionary<TIndex, TData>();

		/// <summary>
		/// Returns if Hashed Dictionary contains the key
		/// </summary>
		public bool ContainsKey( TIndex index ) => Dict.ContainsKey( index );

		/// <summary>
		/// Remove the entry by index from both the Indexed List and the Hashed Dictionary
		/// </summary>
		public void RemoveAt( TIndex ndx )
		{
			if( ContainsKey( ndx ) )
			{
				var data = Dict[ ndx ];

				Dict.Remove( ndx );
				// IndexOf compares by equality and finds the first match, so the same instance
				// stored under two keys removes the earlier list entry.
				base.RemoveAt( base.IndexOf( data ) );
			}
		}

		/// <summary>
		/// Access the Hashed Dictionary, create and return a new instance if it doesn't already contain the key
		/// </summary>
		public TData this[ TIndex index ]
		{
			get 
			{
				// A missing key throws inside the getter; the catch then stores a new TData under
				// that key, so reading creates the entry.
				try { return Dict[ index ]; }
				catch
				{
					var nu = new TData();

					this[ index ] = nu;
					return nu;
				}
			}
			set
			{
				if( ContainsKey( index ) ) 
				{
					var data = Dict[ index ];
					// The list slot is found by value, so the list order is kept when an entry is
					// replaced.
					int i = base.IndexOf( data );

					base[ i ] = value;

					Dict[ index ] = value;
				}
				else Add( index, value );
			}
		}
	}
}
