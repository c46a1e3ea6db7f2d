namespace Protocol.Data
{
    /// <summary>
    /// Cutoffs determine when an amount is exceeded and the Service Level is upgraded.
    /// </summary>
    public enum CUTOFF_TYPE : byte
    {
        /// <summary>
        /// This enum is byte-backed. Values are sent as numbers, so keep them fixed.
        /// </summary>
        AMOUNT       = 0,    
        WEIGHT       = 1,
        VOLUME       = 2,
    };
}
