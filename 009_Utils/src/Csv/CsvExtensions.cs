/*
 * Extension methods that write a Csv instance to a stream or a file by forwarding to the static
 * Csv.Write and Csv.WriteToFile methods.
 */
using System.IO;
using System.Text;

namespace Utils.Csv
{
    public static class CsvExtensions
    {
        public static void Write(this Csv csvData, Stream stream, Encoding encoding = null)
        {
            Csv.Write(csvData, stream, encoding);
        }

        public static void WriteToFile(this Csv csvData, string fileName, Encoding encoding = null)
        {
            Csv.WriteToFile(csvData, fileName, encoding);
        }
    }
}
