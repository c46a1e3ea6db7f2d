namespace Protocol.Data
{
    /// <summary>
    /// Values are LOGIN 0, STAFF 1, TRIP 2, DOMESTIC 3, so inserting a member earlier renumbers the
    /// later ones.
    /// </summary>
    public enum LOG { LOGIN = 0, STAFF, TRIP, DOMESTIC }
}
