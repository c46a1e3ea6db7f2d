namespace Protocol.Data
{
    /// <summary>
    /// One cutoff of a package type (PackageType.Cutoffs).
    /// </summary>
    public class Cutoff
    {
    }
}
