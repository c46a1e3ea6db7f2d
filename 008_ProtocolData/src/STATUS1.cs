/*
 * Combinable signed-byte bit flags; zero, UNSET, means no flag is set.
 */
namespace Protocol.Data
{
    [System.Flags]
    public enum STATUS1 : sbyte { UNSET = 0, CLAIMED = 0x01, UNDELIVERED = 0x02, WAS_DELETED = 0x04, INVOICED = 0x08 }
}
