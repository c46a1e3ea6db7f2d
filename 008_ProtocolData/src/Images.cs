using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Protocol.Data
{
    /// <summary>
    /// Asks for the images of one kind stored under a name or id, scaled to Resolution.
    /// </summary>
    public class GetImages
    {
        /// <summary>
        /// TRIP: the images taken for a trip, looked up by its trip id.
        /// </summary>
        public enum IMAGE_TYPE : byte
        {
            TRIP
        }

        public class ImageResolution
        {
            [JsonIgnore]
            public int Height { get => H; set => H = value; }
            public int H { get; set; }
            [JsonIgnore]
            public int Width { get => W; set => W = value; }
            public int W { get; set; }
        }

        [JsonIgnore]
        public IMAGE_TYPE ImageType { get => T; set => T = value; }
        public IMAGE_TYPE T { get; set; } = IMAGE_TYPE.TRIP;
        [JsonIgnore]
        public string ImageNameOrId { get => N; set => N = value; }
        public string N { get; set; } = "";
        [JsonIgnore]
        public ImageResolution Resolution { get => R; set => R = value; }
        public ImageResolution R { get; set; } = new ImageResolution();
    }

    /// <summary>
    /// One stored image with the trip status it was taken at.
    /// </summary>
    public class Image
    {
        [JsonIgnore]
        public string Name { get => N; set => N = value; }
        public string N { get; set; } = "";
        [JsonIgnore]
        public byte[] Bytes { get => B; set => B = value; }
        public byte[] B { get; set; } = new byte[0];
        [JsonIgnore]
        public STATUS Status { get => S; set => S = value; }
        public STATUS S { get; set; } = STATUS.UNSET;
        [JsonIgnore]
        public DateTimeOffset DateTime { get => D; set => D = value; }
        public DateTimeOffset D { get; set; } = DateTimeOffset.MinValue;
    }

    public class Images : List<Image>
    {
    }
}
