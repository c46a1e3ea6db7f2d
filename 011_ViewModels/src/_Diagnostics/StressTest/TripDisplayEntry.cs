using Protocol.Data;

namespace ViewModels._Diagnostics.StressTest
{
    /// <summary>
    /// A trip created by the stress test, listed on the page as it is sent.
    /// </summary>
    public class TripDisplayEntry : TripUpdate
    {
    }
}
