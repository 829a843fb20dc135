/*
 * Reads fields from a file name split on hyphens after directory and extension are removed: part 0
 * is EventID, and part 1 equal to "1" sets SlideshowUsable. IsSlideshowFileName accepts names with
 * at least three parts whose second part is one character. FromFileName does not check that rule
 * itself.
 */
using System;

namespace CommandLibrary
{
    public class SlideshowFileInfo
    {
        public string EventID
        {
            get;
            private set;
        }

        public string FileName
        {
            get;
            private set;
        }

        public bool SlideshowUsable
        {
            get;
            private set;
        }

        public override string ToString()
        {
            // FileName is left out of the text.
            return $"EventID: {EventID}, {nameof(SlideshowUsable)}: {SlideshowUsable}";
        }

        public static bool IsSlideshowFileName(string fileName)
        {
            // Example: "pics/E42-1-003.jpg" gives "E42-1-003", split into ["E42", "1", "003"]:
            // three parts, second of length 1, so true.
            string[] splitFileName = System.IO.Path.GetFileNameWithoutExtension(fileName).Split('-');

            return splitFileName.Length > 2 && splitFileName[1].Length == 1;
        }

        public static SlideshowFileInfo FromFileName(string fileName)
        {
            string[] splitFileName = System.IO.Path.GetFileNameWithoutExtension(fileName).Split('-');

            // Example: "photo.jpg" gives EventID "photo" and SlideshowUsable false;
            // "E42-2-003.jpg" is also not usable, since only "1" counts.
            return new SlideshowFileInfo()
            {
                EventID = splitFileName.Length > 0 ? splitFileName[0] : string.Empty,
                FileName = fileName,
                SlideshowUsable = splitFileName.Length > 1 ? splitFileName[1].Equals("1") : false
            };
        }
    }
}
