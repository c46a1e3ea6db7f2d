/*
 * Holds one CSV value stored as text, a double or a decimal, with a private TYPE flag saying which
 * one is current. Reading the value as another kind converts it with the invariant culture, stores
 * the result and switches the flag, so a read can change what the cell holds. Implicit operators
 * build cells from string, double and decimal and read them back, and AsFileString gives the form
 * written to a file, where only text cells are quoted.
 */
using System.Globalization;
namespace Utils.Csv
{
    public class Cell
    {
        public string          AsString
        {
            get => ToString();
            set
            {
                Type = TYPE.STRING;
                _StringContent = value;
            }
        }
        public double        AsDouble
        {
            // Reading a text cell as a double parses it and keeps the double, so "1,000" reads as
            // 1000 and a later AsString returns "1000", not the original text.
            get => ToDouble();
            set
            {
                Type = TYPE.DOUBLE;
                _DoubleContent = value;
            }
        }

        public decimal       AsDecimal
        {
            get => ToDecimal();
            set
            {
                Type = TYPE.DECIMAL;
                _DecimalContent = value;
            }
        } 

        private double _DoubleContent;
        private decimal _DecimalContent;
        private string _StringContent = "";
        private TYPE Type = TYPE.STRING;

        private double ToDouble()
        {
	        double value;
            switch (Type)
            {
                case TYPE.DOUBLE:
                    return _DoubleContent;
                case TYPE.STRING:
	                // Parsing uses the invariant culture, as ToString writes the invariant culture.
	                // Text that does not parse becomes 0.
	                if (!double.TryParse(_StringContent, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
		                value = 0;
                    break;
                case TYPE.DECIMAL:
	                value = (double)_DecimalContent;
                    break;
                default:
	                value = 0;
                    break;
            }

            Type = TYPE.DOUBLE;
            return _DoubleContent = value;
        }

        private decimal ToDecimal()
        {
	        decimal value;
            switch (Type)
            {
                case TYPE.DECIMAL:
                    return _DecimalContent;
                case TYPE.DOUBLE:
	                // Casting a double outside the decimal range, or NaN, throws OverflowException
	                // here, before the cell's type is changed.
	                value = (decimal)_DoubleContent;
                    break;
                case TYPE.STRING:
	                // NumberStyles.Number allows no exponent, so "1e3" reads as 0 here while
	                // AsDouble reads it as 1000.
	                if (!decimal.TryParse(_StringContent, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
		                value = 0;
                    break;
                default:
	                value = 0;
                    break;
            }

            Type = TYPE.DECIMAL;
            return _DecimalContent = value;
        }

        private string ToString()
        {
	        string value;
            switch (Type)
            {
                case TYPE.STRING: return _StringContent;
                case TYPE.DECIMAL:
	                value = _DecimalContent.ToString(CultureInfo.InvariantCulture);
	                break;
                case TYPE.DOUBLE:
	                value = _DoubleContent.ToString(CultureInfo.InvariantCulture);
	                break;
                default: // does not happen.
	                value = "";
	                break;
            }

            Type = TYPE.STRING;
            return _StringContent = value;
        }
		
        public static implicit operator string(Cell c) => c.AsString;
        public static implicit operator Cell(string s) => new Cell{_StringContent = s};
        public static implicit operator double(Cell c) => c.AsDouble;
        public static implicit operator Cell(double d) => new Cell{_DoubleContent = d, Type = TYPE.DOUBLE};
        public static implicit operator decimal(Cell c) => c.AsDecimal;
        public static implicit operator Cell(decimal d) => new Cell{_DecimalContent = d, Type = TYPE.DECIMAL};
		
        internal string AsFileString
        {
            get
            {
                // The type is saved and put back because reading AsString turns a numeric cell
                // into text; this way writing a cell does not change its kind.
                TYPE T = Type;
                string Content = AsString.Replace("\"","\"\"");
                Type = T;
                // Text cells are quoted with inner quotes doubled, so a"b is written as "a""b";
                // numbers are written bare, such as 2.5.
                return Type == TYPE.STRING ? $"\"{Content}\"" : Content;
            }
        }

        /// <summary>
        /// Only the field that matches the current kind is up to date; the other backing fields can
        /// keep older values.
        /// </summary>
        private enum TYPE
        {
            STRING,
            DOUBLE,
            DECIMAL
        }
    }
}
