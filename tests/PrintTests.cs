/*
 * Tests ImagePrinter and ImageProcessor on in-memory bitmaps and temporary files. It covers
 * PrintFile's argument checks, border drawing through the private DrawImage method, and Resize's
 * handling of the aspect ratio. Like CommandTests, it needs at least one installed printer.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using ImageProcessLibrary;
using PrintLibrary;
using Xunit;

namespace Tests
{
    public class PrintTests
    {
        private static readonly string Printer = new PrinterManager().GetInstalledNames()[0];

        [Fact]
        public void PrintFileRejectsBadFilesAndPaperSizes()
        {
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            string empty = Path.GetTempFileName();
            string photo = Path.GetTempFileName();
            using (var bitmap = new Bitmap(40, 20))
            {
                bitmap.Save(photo, ImageFormat.Png);
            }
            var printer = new ImagePrinter();

            Exception e = Assert.ThrowsAny<Exception>(() => printer.PrintFile(missing, Printer, "A4", 1, null, null, false));
            Assert.Equal("PrintException", e.GetType().Name);
            Assert.Equal($"The file \"{missing}\" does not exist.", e.Message);
            // An existing but zero-length file gets the same "does not exist" message as a missing
            // one.
            Assert.Equal($"The file \"{empty}\" does not exist.", Assert.ThrowsAny<Exception>(() => printer.PrintFile(empty, Printer, "A4", 1, null, null, false)).Message);
            // A valid image with an unknown paper size gets a message naming that size.
            Assert.Equal("The paper size \"Nope\" is invalid.", Assert.ThrowsAny<Exception>(() => printer.PrintFile(photo, Printer, "Nope", 1, null, null, false)).Message);
        }

        [Fact]
        public void BorderFramesTheImage()
        {
            var border = Newtonsoft.Json.JsonConvert.DeserializeObject<PrintBorder>("{\"red\":255,\"width\":10}");
            using (var photo = new Bitmap(100, 100))
            using (var page = new Bitmap(100, 100))
            {
                using (Graphics graphics = Graphics.FromImage(photo))
                {
                    graphics.Clear(Color.Blue);
                }
                using (Graphics graphics = Graphics.FromImage(page))
                {
                    graphics.Clear(Color.White);
                    // DrawImage is private, so it is reached through reflection; the arguments are
                    // the image, the target rectangle, the graphics, the border, then null and
                    // false.
                    typeof(ImagePrinter).GetMethod("DrawImage", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(new ImagePrinter(), new object[] { photo, new RectangleF(0, 0, 100, 100), graphics, border, null, false });
                }
                // Pixels on the diagonal: 5 and 95 fall inside the 10-pixel border and must be
                // red, while 15 and 85 lie within it and show the blue photo.
                Assert.Equal(new[] { Color.Red, Color.Blue, Color.Blue, Color.Red }.Select(color => color.ToArgb()), new[] { 5, 15, 85, 95 }.Select(p => page.GetPixel(p, p).ToArgb()));
            }
        }

        [Fact]
        public void ResizeKeepsTheAspectRatioInsideTheBox()
        {
            var processor = new ImageProcessor();
            using (var wide = new Bitmap(400, 200))
            using (var tall = new Bitmap(200, 400))
            using (Image wideResized = processor.Resize(wide, 100, 100))
            using (Image tallResized = processor.Resize(tall, 100, 80))
            using (Image stretched = processor.Resize(wide, 100, 100, false))
            {
                // A 400×200 image in a 100×100 box scales by 0.25 to 100×50, and 200×400 in 100×80
                // scales by 0.2 to 40×80. Passing false stretches the image to exactly 100×100.
                // The source keeps its size, so Resize returns a new image.
                Assert.Equal(new Size(100, 50), wideResized.Size);
                Assert.Equal(new Size(40, 80), tallResized.Size);
                Assert.Equal(new Size(100, 100), stretched.Size);
                Assert.Equal(new Size(400, 200), wide.Size);
            }
        }
    }
}
