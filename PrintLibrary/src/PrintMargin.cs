/*
 * Holds page margins read by Json.NET from lowercase keys and turns them into a
 * System.Drawing.Printing Margins value for the print document.
 */
using Newtonsoft.Json;
using System.Drawing.Printing;

namespace PrintLibrary
{
    /// <summary>
    /// PrintMargin data class.
    /// </summary>
    public class PrintMargin
    {
        [JsonProperty(PropertyName = "bottom")]
        public int Bottom { get; private set; }

        [JsonProperty(PropertyName = "left")]
        public int Left { get; private set; }

        [JsonProperty(PropertyName = "right")]
        public int Right { get; private set; }

        [JsonProperty(PropertyName = "top")]
        public int Top { get; private set; }

        /// <summary>
        /// Margins rejects negative values with an ArgumentException, so a negative margin from
        /// JSON fails here.
        /// </summary>
        public Margins ToMargins()
        {
            return new Margins
            {
                Bottom = Bottom,
                Left = Left,
                Right = Right,
                Top = Top
            };
        }
    }
}
