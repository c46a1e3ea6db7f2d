/*
 * String extension helpers: substring and list searches, hex dumps of UTF-16 text, byte decoding
 * guided by a byte-order mark, character filtering and whitespace packing, identifier and number
 * clean-up, address and delimiter splitting, and fixed-size chunking. Most methods build a new
 * string by scanning characters one at a time and keeping, replacing or dropping each. Letter and
 * digit tests are ASCII-only. Null input throws in most methods; NullTrim, MaxLength, Chunks,
 * SubStr and the IsNull helpers instead return a value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Utils
{
  public static class Strings
  {
    /// <summary>
    /// True if any entry is an ordinal substring of txt; an empty array gives false.
    /// </summary>
    public static bool Contains(this string txt, string[] strings) => strings.Any(txt.Contains);

    public static bool Contains(this string text, string value, StringComparison stringComparison)
    {
      return text.IndexOf(value, stringComparison) >= 0;
    }

    /// <summary>
    /// Matches whole elements, not substrings, under the given comparison.
    /// </summary>
    public static bool Contains(this IEnumerable<string> text, string value, StringComparison stringComparison)
    {
      return text.Any(t => String.Compare(t, value, stringComparison) == 0);
    }

    static internal char ToHexDigit(byte nibble)
    {
      nibble &= 0xF;
      // Maps 0-9 to '0'-'9' and 10-15 to 'A'-'F'; higher bits were masked off above.
      return (char)(nibble <= 9 ? '0' + nibble : 'A' + nibble - 10);
    }

    static internal string ByteToHex(byte b)
    {
      return $"{ToHexDigit((byte)(b >> 4))}{ToHexDigit(b)}";
    }

    static internal string WordToHex(ushort word)
    {
      // Always four digits, high byte first.
      return ByteToHex((byte)(word >> 8)) + ByteToHex((byte)(word & 0xFF));
    }

    public static string ToHex(this string s, string separator = " ", bool zeroSuppress = true)
    {
      var buf = new System.Text.StringBuilder();
      var first = true;

      foreach (var ch in s)
      {
        if (!first)
          buf.Append(separator);
        else
          first = false;
        var hex = WordToHex(ch);
        if (zeroSuppress)
        {
          // Leading zeros are dropped and then one zero is added back to keep an even digit count:
          // 'A' (0041) gives "41", 0x0100 gives "0100", and NUL gives "00".
          hex = hex.TrimStart('0');

          switch (hex.Length)
          {
            case 0:
              hex = "00";
              break;

            case 1:
            case 3:
              hex = "0" + hex;
              break;
          }
        }

        buf.Append(hex);
      }

      return buf.ToString();
    }

    public static string ToUnicodeString(this byte[] bytes)
    {
      var buffer = new ReadOnlySpan<byte>(bytes);
      int bufferSize = buffer.Length;

      return bufferSize switch
      {
        0 => "",
        1 => ((char)buffer[0]).ToString(),
      _ => buffer[0] switch
        {
          0xEF when bufferSize > 3 && buffer[1] == 0xBB && buffer[2] == 0xBF => System.Text.Encoding.UTF8.GetString(buffer.Slice(3).ToArray()),
          0xFE when bufferSize > 2 && buffer[1] == 0xFF => System.Text.Encoding.BigEndianUnicode.GetString(buffer.Slice(2).ToArray()),
          0xFF when bufferSize > 4 && buffer[1] == 0xFE && buffer[2] == 0 && buffer[3] == 0 => System.Text.Encoding.UTF32.GetString(buffer.Slice(4).ToArray()),
          0xFF when bufferSize > 2 && buffer[1] == 0xFE => System.Text.Encoding.Unicode.GetString(buffer.Slice(2).ToArray()),
          0x00 when bufferSize > 4 && buffer[1] == 0 && buffer[2] == 0xFE && buffer[3] == 0xFF => throw new NotSupportedException("UTF-32 Big Endian Not Supported"),
          _ => System.Text.Encoding.UTF8.GetString(bytes)
        },
      };
    }

    public static string AlphaNumericAndSpaces(this string str, bool trim = false, bool pack = false)
    {
      var sb = new System.Text.StringBuilder();
      foreach (var ch in str)
      {
        if (ch >= 'A' && ch <= 'Z') sb.Append(ch);
        else if (ch >= 'a' && ch <= 'z') sb.Append(ch);
        else if (ch >= '0' && ch <= '9') sb.Append(ch);
        else if (ch == 8 || ch == ' ') sb.Append(' ');
      }
      var s = sb.ToString();
      // When pack is set, trim is passed to Pack instead of applied here.
      return pack ? s.Pack(trim) : trim ? s.Trim() : s;
    }

    public static string ReplaceLastOccurrence(this string source, string find, string replace, StringComparison comparison = StringComparison.Ordinal)
    {
      int place = source.LastIndexOf(find, comparison);
      return place == -1 ? source : source.Remove(place, find.Length).Insert(place, replace);
    }

    /// <summary>
    /// Trims the start of the specified target string of all occurrences of the specified trimString
    /// using the specified comparison.
    /// </summary>
    /// <param name="target">String to trim from this instance.</param>
    /// <param name="trimString">String to trim from the start of this instance.</param>
    public static string TrimStart(this string target, string trimString, StringComparison comparison)
    {
      if (!String.IsNullOrEmpty(target) && !String.IsNullOrEmpty(trimString))
      {
        var trimLength = trimString.Length;
        // Removes the prefix repeatedly: "abab" with "ab" gives "", "aab" with "a" gives "b".
        while (target.StartsWith(trimString, comparison))
          target = target.Substring(trimLength);
      }
      return target;
    }

    public static string TrimToLower(this string txt) => txt.Trim().ToLower();
    public static string TrimToUpper(this string txt) => txt.Trim().ToUpper();

    public static string NullTrim(this string str) => str == null ? "" : str.Trim();

    public static string SubStr(this string str, int startIndex, int length)
    {
      try
      {
        // A length past the end is clamped, so "hello".SubStr(3, 10) gives "lo"; a bad start index
        // or null str makes Substring throw and "" is returned.
        return startIndex + length > str.Length
          ? str.Substring(startIndex)
          : str.Substring(startIndex, length);
      }
      catch
      {
        return "";
      }
    }

    public static string ToNumeric(this string txt, bool allowDecimal = false)
    {
      if (!allowDecimal)
      {
        // Without decimals everything from the first '.' is discarded, so "12.9" gives "12" and
        // never rounds.
        var idx = txt.IndexOf('.');
        if (idx >= 0)
          txt = txt.Substring(0, idx);
      }

      // Starting as true when decimals are off means a '.' is never appended in that mode.
      var haveDecimal = !allowDecimal;
      var first = false;
      var haveDigits = false;
      var buf = new StringBuilder();

      foreach (var c in txt)
      {
        switch (c)
        {
          case '+':
          case '-':
            // The "first" flag is set once any sign, '.' or digit has been seen, so only a leading
            // '-' survives; '+' is always dropped and other characters are skipped without setting
            // it.
            if (!first && c == '-') buf.Append(c);
            break;

          case '.':
            if (!haveDecimal)
            {
              haveDecimal = true;
              // Only the first '.' is kept, with "0" in front if no digit came earlier: "abc.5"
              // gives "0.5" and "1.2.3" gives "1.23".
              buf.Append(haveDigits ? "." : "0.");
            }
            break;

          default:
            if (c < '0' || c > '9') continue;
            haveDigits = true;
            buf.Append(c);
            break;
        }
        first = true;
      }

      // Drops a trailing '.' or '-', so "12." gives "12" and "-" gives "".
      return buf.ToString().TrimEnd(new char[] { '.', '-' });
    }

    public static bool ToBool(this string value)
    {
      // Only "true" and "t", in any case and with surrounding whitespace, give true.
      return TrimToLower(value) switch
      {
        "true" => true,
        "t" => true,
        _ => false,
      };
    }

    public static int Compare(this string str1, string str2, StringComparison strCmp = StringComparison.InvariantCulture)
    {
      return string.Compare(str1, str2, strCmp);
    }

    public static bool CompareEqualsIgnoreCase(this string str1, string str2, StringComparison strCmp = StringComparison.InvariantCulture)
    {
      // Always compares with OrdinalIgnoreCase.
      return Compare(str1, str2, StringComparison.OrdinalIgnoreCase) == 0;
    }

    public static bool IsNullOrEmpty(this string str) => string.IsNullOrEmpty(str);

    public static bool IsNotNullOrEmpty(this string str) => !string.IsNullOrEmpty(str);

    public static bool IsNullOrWhiteSpace(this string str) => string.IsNullOrWhiteSpace(str);

    public static bool IsNotNullOrWhiteSpace(this string str) => !string.IsNullOrWhiteSpace(str);

    public static bool IsAlpha(this char c) => (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');

    public static bool IsAlphaNumeric(this char c) => (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9');

    public static bool IsAlphaNumeric(this string txt)
    {
      foreach (var c in txt)
        if (!c.IsAlphaNumeric())
          return false;

      return true;
    }

    public static string Capitalise(this string value) => CultureInfo.CurrentCulture.TextInfo.ToTitleCase(value.ToLower());

    public static string ToAlphaNumeric(this string txt)
    {
      var buf = new StringBuilder();
      if (txt.IsNotNullOrWhiteSpace())
        foreach (var c in txt)
          if (c.IsAlphaNumeric())
            buf.Append(c);

      return buf.ToString();
    }

    public static string ToIdent(this string value)
    {
      var first = true;
      var buf = new StringBuilder();

      foreach (var c in value)
      {
        // Output has one character per input character: letters and '_' are kept, digits are kept
        // except in first position, and the rest become '_', so "1st place" gives "_st_place".
        bool isChar = c.IsAlpha() || c == '_' ? true : false;
        if (isChar) buf.Append(c);
        else if (!first && c >= '0' && c <= '9') buf.Append(c);
        else buf.Append('_');
        first = false;
      }

      return buf.ToString();
    }

    /// <summary>
    /// Both parse with the current culture's number format.
    /// </summary>
    public static bool IsInteger(this string value) => long.TryParse(value, out _);

    public static bool IsNumeric(this string value) => double.TryParse(value, out _);

    public static string Between(this string text, string first, string last, StringComparison culture = StringComparison.Ordinal)
    {
      // Spans from the first occurrence of first to the last occurrence of last: "a[b]c[d]e" with
      // "[" and "]" gives "b]c[d"; null when either is missing or nothing lies between.
      var start = text.IndexOf(first, culture);

      if (start >= 0)
      {
        start += first.Length;
        var end = text.LastIndexOf(last, culture);

        if (end >= 0 && end > start)
          return text.Substring(start, end - start);
      }

      return null;
    }

    public static string Pack(this string str, bool trim = true)
    {
      if (trim) str = str.Trim();
      var buf = new StringBuilder();
      var inWS = false;
      foreach (var c in str)
      {
        // Characters with codes up to 32, meaning controls and space, collapse in runs to a single
        // space.
        if (c <= 32)
        {
          if (!inWS)
          {
            inWS = true;
            buf.Append(' ');
          }
          continue;
        }
        inWS = false;
        buf.Append(c);
      }

      return buf.ToString();
    }

    public static bool IsIdent(this string id)
    {
      var first = true;
      foreach (var c in id)
      {
        bool isChar = c.IsAlpha() || c == '_' ? true : false;

        // Same rule as ToIdent: letters and '_' anywhere, digits after the first character; an
        // empty string counts as an identifier.
        if (isChar || !first && c >= '0' && c <= '9') first = false;
        else return false;
      }
      return true;
    }

    public static bool ContainsNumber(this string id)
    {
      foreach (var c in id)
        if (c >= '0' && c <= '9')
          return true;
      return false;
    }

    public static (string number, string direction, string street) SplitAddress(this string addressLine)
    {
      var split = addressLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      // Fewer than two space-separated tokens makes the indexing throw IndexOutOfRangeException.
      bool firstIsNumber = split[0].ContainsNumber();
      bool secondIsNumber = split[1].ContainsNumber();

      // A first token without digits makes the whole line the street; a digit-free second token
      // puts the first token in the second slot and the rest in street; otherwise the first three
      // slots are filled in order.
      if (!firstIsNumber)
        return ("", "", split[0] + " " + string.Join(" ", split.Skip(1)));
      else
        if (!secondIsNumber)
        return ("", split[0], split[1] + " " + string.Join(" ", split.Skip(2)));

      return (split[0], split[1], split[2] + " " + string.Join(" ", split.Skip(3)));
    }

    public static string MaxLength(this string value, int maxLength) => value == null ? "" : value.Substring(0, Math.Min(value.Length, maxLength));

    public static IList<string> Chunks(this string value, int chunkSize, int maxChunks)
    {
      var chunks = new List<String>();
      if (maxChunks > 0 && value != null)
      {
        var length = value.Length;
        if (length > 0)
        {
          // The count is capped by maxChunks, and the loop stops early once the text runs out: 10
          // characters with chunkSize 4 give "abcd", "efgh", "ij"; a chunkSize of zero throws
          // DivideByZeroException.
          var totalChunks = Math.Min(length / chunkSize + 1, maxChunks);
          var span = value.AsSpan();
          for (int i = 0; length > 0 && i < totalChunks; i++, length -= chunkSize)
          {
            int len = Math.Min(length, chunkSize);
            chunks.Add(span.Slice(i * chunkSize, len).ToString());
          }
        }
      }
      return chunks;
    }
  }
}
