namespace Protocol.Data
{
    /// <summary>
    /// The highest bit used is 0x20, which still fits in the signed byte. TEMPORARY marks a trip
    /// that only stands until it is replaced; the boards drop it while it is active.
    /// </summary>
    [System.Flags]
    public enum STATUS2 : sbyte { UNSET = 0, WAS_UNDELIVERABLE = 0x01, WAS_PICKED_UP = 0x02, DONT_SEND_TO_DRIVER = 0x04, DONT_UPDATE_POP = 0x8, DONT_UPDATE_POD = 0x10, TEMPORARY = 0x20 }
}
