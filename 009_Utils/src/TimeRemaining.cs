/*
 * Estimates time left for a batch job as the average time between calls to Remaining multiplied by
 * the items still to do. The first call after construction or Reset counts the initial interval as
 * one sample, so early estimates are not zero. Each later call adds the time since the previous
 * call. With the default 3 seconds, a first call with 10 items gives 30 s; a second call 5 s later
 * gives (3 + 5) / 2 = 4 s per item.
 */
using System;

namespace Utils
{
  public class TimeRemaining
  {
    private readonly long InitialTicks;
    private uint CurrentSampleCount;
    private DateTime LastSampleTime;
    private long TotalTicks;

    public TimeRemaining(int initialIntervalInSeconds)
    {
      InitialTicks = new TimeSpan(0, 0, 0, initialIntervalInSeconds).Ticks;
    }

    public TimeRemaining() : this(3) { }

    public TimeSpan Remaining(uint remainingItems)
    {
      var now = DateTime.UtcNow;
      if (CurrentSampleCount == 0)
      {
        LastSampleTime = now;
        TotalTicks = InitialTicks;
      }

      var t = (now - LastSampleTime).Ticks;
      TotalTicks += t;
      LastSampleTime = now;
      var average = TotalTicks / (long)(++CurrentSampleCount);
      var remain = average * remainingItems;

      return new TimeSpan(remain);
    }

    /// <summary>
    /// The next Remaining call restarts timing and re-seeds with the initial interval.
    /// </summary>
    public void Reset()
    {
      CurrentSampleCount = 0;
      TotalTicks = 0;
    }

    public TimeSpan Remaining(int remainingItems) => Remaining((uint)remainingItems);

    public string ToString(uint remainingItems) => Remaining(remainingItems).ToString(@"hh\:mm\:ss");

    public string ToString(int remainingItems) => ToString((uint)remainingItems);

    public string ToString(uint totalItems, uint currentItem) => ToString(totalItems - currentItem);

    /// <summary>
    /// A negative difference wraps to a very large unsigned count when cast.
    /// </summary>
    public string ToString(int totalItems, int currentItem) => ToString((uint)(totalItems - currentItem));
  }
}
