using System;

namespace Utils {
   public static class ArrayExtensions {

      #region Array

      /// <summary>
      /// Returns a subrange of a given array.
      /// </summary>
      /// <param name="array">Array to pull sub-range of.</param>
      /// <param name="from">Index to start.</param>
      /// <param name="to">Index-1 to end.</param>
      /// <returns>The values found in index >= from and index &lt; to, period.</returns>
      public static object[] Range(this object[] array, int from, int to) {
         // The range is half-open, so Range(a, 2, 5) copies indexes 2, 3 and 4. If to is less than
         // from, the size is negative and the array allocation throws.
         int size = to - from;
         object[] ret = new object[size];
         Array.Copy(array, from, ret, 0, size);
         return ret;
      }
            

      #endregion

      /// <summary>
      /// SequenceEqual compares both length and contents element by element, so arrays of different
      /// lengths are never equal.
      /// </summary>
      public static bool ArrayCompare(ReadOnlySpan<byte> a1, ReadOnlySpan<byte> a2) => a1.SequenceEqual(a2);
      public static bool ArrayCompare(ReadOnlySpan<int> a1, ReadOnlySpan<int> a2) => a1.SequenceEqual(a2);

   }
}
