namespace EvveRen.Globals
{
    /// <summary>
    /// Utility class to hold application global setting
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Process-wide and writable by any code; reassigning it raises no notification.
        /// </summary>
        public static string SaveFolder = "Default";
    }
}
