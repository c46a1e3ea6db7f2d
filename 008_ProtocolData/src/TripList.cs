using System.Collections.Generic;

namespace Protocol.Data
{
    /// <summary>
    /// A non-named List of Trip objects. Handy for the results of a search filter.
    /// </summary>
    public class TripList : List<Trip>
    {
        /// <summary>
        /// Constructor to create an empty collection.
        /// </summary>
        public TripList(){ }

        /// <summary>
        /// Constructor to initialize a collection with a range of existing collection.
        /// </summary>
        /// <param name="trips">A range of data.</param>
        public TripList( IEnumerable<Trip> trips )
        {
            // AddRange throws ArgumentNullException when trips is null. An empty sequence gives an
            // empty list.
            AddRange( trips );
        }
    }
}
