/*
 * Holds one printer's name, UNC path and status flags; the flags are set only inside the assembly,
 * and the copy constructor duplicates all five values.
 */
using System.Printing;

namespace EvraVex
{
    public class PrinterInfo
    {
        public string Name { get; internal set; } = "";
        public string UncPath { get; internal set; } = "";
        public bool Available { get; internal set; } = false;
        public bool OnLine { get; internal set; } = false;
        public bool InError { get; internal set; } = false;
        /// <summary>
        /// True only when the printer is available and online and reports no error.
        /// </summary>
        public bool Ok => Available && OnLine && !InError;
        public PrinterInfo()
        {
        }

        public PrinterInfo(PrinterInfo p)
        {
            Name = p.Name;
            UncPath = p.UncPath;
            Available = p.Available;
            OnLine = p.OnLine;
            InError = p.InError;
        }
    }
}
