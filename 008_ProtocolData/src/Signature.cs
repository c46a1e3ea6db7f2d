using Newtonsoft.Json;
using System;

namespace Protocol.Data
{
    /// <summary>
    /// One signature taken during a trip, with the status the trip had when it was signed. Points
    /// holds the strokes as comma-separated "flag:x:y" entries, where flag 1 joins a point to the
    /// one before it; Height and Width are the size of the area it was drawn in.
    /// </summary>
    public class Signature
    {
        [JsonIgnore]
        public DateTimeOffset Date { get => D; set => D = value; }
        public DateTimeOffset D { get; set; } = DateTimeOffset.MinValue;
        [JsonIgnore]
        public int Height { get => H; set => H = value; }
        public int H { get; set; }
        [JsonIgnore]
        public int Width { get => W; set => W = value; }
        public int W { get; set; }
        [JsonIgnore]
        public string Points { get => P; set => P = value; }
        public string P { get; set; } = "";
        [JsonIgnore]
        public STATUS Status { get => S; set => S = value; }
        public STATUS S { get; set; } = STATUS.UNSET;
        [JsonIgnore]
        public STATUS1 Status1 { get => S1; set => S1 = value; }
        public STATUS1 S1 { get; set; } = STATUS1.UNSET;
    }
}
