/*
 * Prints one image file on a named printer through System.Drawing.Printing. PrintFile rejects
 * missing or empty files, sets up a PrintDocument with the printer name, copy count, optional
 * margins and optional paper size, and hooks its events before calling Print. The PrintPage
 * handler reloads the image and hands it to DrawImage, which may turn it, stretches it to the
 * printable area and draws an optional colored border first. BeginPrint and EndPrint are relayed
 * as PrintStarted and PrintEnded, and other exceptions are passed through
 * PrintException.FromException.
 */
using ImageProcessLibrary;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;

namespace PrintLibrary
{
    public delegate void PrintEndedHandler(PrintEndedEventArgs args);

    public delegate void PrintStartedHandler(PrintStartedEventArgs args);

    public class ImagePrinter : IImagePrinter
    {
        private const string ErrorFileDoesNotExist = "The file \"{0}\" does not exist.";
        private const string ErrorPaperSize = "The paper size \"{0}\" is invalid.";

        private static readonly Margins MarginsDefaultDocument = new Margins(0, 0, 0, 0);
        private static readonly Margins MarginsDefaultPrinter = new Margins(0, 0, 0, 0);

        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check when
        /// nobody has subscribed.
        /// </summary>
        public event PrintEndedHandler PrintEnded = delegate (PrintEndedEventArgs e) { };
        public event PrintStartedHandler PrintStarted = delegate (PrintStartedEventArgs e) { };

        public void PrintFile(string fileName, string printerName, string paperSize, int copiesCount, PrintBorder border, PrintMargin margin, bool useRotatedImage)
        {
            try
            {
                // Check if the file exists
                if (!File.Exists(fileName) || new FileInfo(fileName).Length == 0)
                {
                    throw new PrintException(string.Format(ErrorFileDoesNotExist, fileName));
                }

                using (var printDocument = new PrintDocument())
                {
                    printDocument.PrinterSettings.PrinterName = printerName;
                    printDocument.PrinterSettings.Copies = (short)copiesCount;
                    if (margin != null)
                    {
                        // With OriginAtMargins set, drawing coordinates start at the left and top
                        // margin rather than at the page corner.
                        printDocument.OriginAtMargins = true;

                        Margins newMargin = margin.ToMargins();
                        // Only left and top stay in the page settings; DrawImage applies the right
                        // and bottom values later as an offset of the drawing position.
                        newMargin.Right = 0;
                        newMargin.Bottom = 0;
                        printDocument.DefaultPageSettings.Margins = newMargin;
                    }
                    if (paperSize != null)
                    {
                        // Left null, the printer's default paper is kept; a name the printer does
                        // not offer makes GetPaperSize throw PrintException.
                        printDocument.DefaultPageSettings.PaperSize = GetPaperSize(printDocument, paperSize);
                    }

                    printDocument.PrintPage += delegate (object sender, PrintPageEventArgs args)
                    {
                        // The image is opened on each PrintPage and disposed after drawing, so the
                        // rotation done in DrawImage changes only this loaded copy. HasMorePages
                        // is left false, so the document has one page.
                        using (Image image = Image.FromFile(fileName))
                        {
                            DrawImage(image, printDocument.DefaultPageSettings.PrintableArea, args.Graphics, border, margin, useRotatedImage);
                        }
                    };

                    printDocument.BeginPrint += delegate (object sender, PrintEventArgs args)
                    {
                        PrintStarted(new PrintStartedEventArgs());
                    };

                    printDocument.EndPrint += delegate (object sender, PrintEventArgs args)
                    {
                        PrintEnded(new PrintEndedEventArgs());
                    };

                    // Print raises BeginPrint, PrintPage and EndPrint before it returns, so the
                    // using block disposes the document only after the job is handed off.
                    printDocument.Print();
                }
            }
            catch (PrintException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw PrintException.FromException(e);
            }
        }

        /// <summary>
        /// Lays the image over the printable area with an optional border inset; the resized copy
        /// supplies only the width and height, while the pixels drawn come from the original image.
        /// </summary>
        private void DrawImage(Image image, RectangleF printableArea, Graphics graphics, PrintBorder border, PrintMargin margin, bool useRotatedImage)
        {
            // For printers that take the turned image, landscape images are turned to portrait to
            // fit the page; square images are left as they are.
            if (useRotatedImage && image.Width > image.Height)
            {
                image.RotateFlip(RotateFlipType.Rotate90FlipNone);
            }
            // image.Width cancels out, so width equals the printable-area width and height its
            // height, and the aspect ratio is not kept; a 4000x3000 image on an 800x1100 area
            // gives 800 by 1100.
            float width = image.Width * (printableArea.Width / image.Width);
            float height = image.Height * (printableArea.Height / image.Height);

            // Draw the image
            using (Image newImage = new ImageProcessor().Resize(image, (int)Math.Round(border == null ? width : width - border.Width * 2), (int)Math.Round(border == null ? height : height - border.Width * 2), true))
            {
                float x = (printableArea.Width - width) / 2;
                float y = (printableArea.Height - height) / 2;

                if (x < 0) x = 0;
                if (y < 0) y = 0;

                // Draw the border (optional)
                if (border != null)
                {
                    // A pen stroke is centered on the rectangle's edge, so the half-width offset
                    // and full-width shrink keep it inside the box: width 800, border 10 gives a
                    // 790-wide rectangle at x+5, stroked from x to x+800. Color parts outside 0 to
                    // 255 make FromArgb throw.
                    using (Pen pen = new Pen(Color.FromArgb(border.Red, border.Green, border.Blue), border.Width))
                    {
                        graphics.DrawRectangle(pen, x + border.Width / 2, y + border.Width / 2, width - border.Width, height - border.Width);
                        // The image starts past the border; its size was cut by twice the border
                        // width, so with 800 and 10 it spans x+10 to x+790.
                        x = x + border.Width;
                        y = y + border.Width;
                    }
                }

                // Drawn inside the border. Subtracting the right and bottom margins shifts the
                // image up and left by those amounts.
                graphics.DrawImage(image, x - (margin == null ? 0 : margin.Right), y - (margin == null ? 0 : margin.Bottom), newImage.Width, newImage.Height);
            }
        }

        /// <summary>
        /// PaperName is compared case-sensitively with ordinal Equals; if the printer lists a name
        /// twice, the first entry is used.
        /// </summary>
        private PaperSize GetPaperSize(PrintDocument printDocument, string name)
        {
            // Find the desired entry
            PaperSize result = printDocument
                .PrinterSettings
                .PaperSizes
                .Cast<PaperSize>()
                .Where(size => size.PaperName.Equals(name))
                .FirstOrDefault();

            // Throw an exception if the paper size was not found
            if (result == null)
            {
                throw new PrintException(string.Format(ErrorPaperSize, name));
            }

            return result;
        }
    }
}
