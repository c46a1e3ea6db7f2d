namespace Protocol.Data
{
    /// <summary>
    /// Numbering differs from IDS1_STATUS after POSTED: here DELETED is 11, there it is 8. PAID,
    /// after UNKNOWN, has the number DisplayTrip.STATUS gives it on the screens.
    /// </summary>
    public enum STATUS : sbyte { UNSET = 0, NEW, ACTIVE, DISPATCHED, PICKED_UP, DELIVERED, VERIFIED, POSTED, INVOICED, SCHEDULED, FINALISED, DELETED, LIMBO, UNKNOWN, PAID }
}
