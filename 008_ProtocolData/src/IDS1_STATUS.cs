/*
 * Signed-byte status codes numbered 0 to 9, plus UNDELIVERED at -3.
 */
namespace Protocol.Data
{
    public enum IDS1_STATUS : sbyte { UNSET = 0, NEW, ACTIVE, DISPATCHED, PICKED_UP, DELIVERED, VERIFIED, POSTED, DELETED, SCHEDULED, UNDELIVERED = -3 }
}
