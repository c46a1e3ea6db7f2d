using Newtonsoft.Json;
using System.Collections.Generic;

namespace Protocol.Data
{
    /// <summary>
    /// Asks the server to evaluate Expression for a data type (e.g. "TRIP" or "SHIFT") with the
    /// given values of its variables.
    /// </summary>
    public class EvaluateFormula
    {
        [JsonIgnore]
        public string Expression { get => E; set => E = value; }
        public string E { get; set; } = "";
        [JsonIgnore]
        public string DataType { get => T; set => T = value; }
        public string T { get; set; } = "";
        [JsonIgnore]
        public Dictionary<string, string> Variables { get => V; set => V = value; }
        public Dictionary<string, string> V { get; set; } = new Dictionary<string, string>();
    }

    public class FormulaResult
    {
        [JsonIgnore]
        public decimal Value { get => V; set => V = value; }
        public decimal V { get; set; }
        [JsonIgnore]
        public List<string> ErrorList { get => E; set => E = value; }
        public List<string> E { get; set; } = new List<string>();
    }

    /// <summary>
    /// The names of the variables a formula of one data type can use.
    /// </summary>
    public class FormulaVariables : List<string>
    {
    }
}
