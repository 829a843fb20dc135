/*
 * Holds a border's red, green and blue components and its width, filled by Json.NET from lowercase
 * keys; ImagePrinter uses Width as both the pen width and the image inset.
 */
using Newtonsoft.Json;

namespace PrintLibrary
{
    /// <summary>
    /// Border data class
    /// </summary>
    public class PrintBorder
    {
        [JsonProperty(PropertyName = "blue")]
        public int Blue { get; private set; }

        [JsonProperty(PropertyName = "green")]
        public int Green { get; private set; }

        [JsonProperty(PropertyName = "red")]
        public int Red { get; private set; }

        [JsonProperty(PropertyName = "width")]
        public int Width { get; private set; }
    }
}
