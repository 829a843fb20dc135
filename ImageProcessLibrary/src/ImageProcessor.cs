/*
 * Computes target dimensions, either fitted within the requested box or taken exactly, then draws
 * the source image scaled onto a new bitmap.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ImageProcessLibrary
{
    public class ImageProcessor : IImageProcessor
    {
        public Image Resize(Image image, int width, int height, bool preserveAspectRatio = true)
        {
            var originalWidth = image.Width;
            var originalHeight = image.Height;

            int newWidth, newHeight;

            if (preserveAspectRatio)
            {
                var widthRatio = (float)width / originalWidth;
                var heightRatio = (float)height / originalHeight;
                // The smaller ratio keeps the whole image inside the box: 800x600 into 400x400
                // gives ratios 0.5 and 0.667, so the result is 400x300.
                var ratio = heightRatio < widthRatio ? heightRatio : widthRatio;
                // The int casts truncate, so sizes round down.
                newWidth = (int)(originalWidth * ratio);
                newHeight = (int)(originalHeight * ratio);
            }
            else
            {
                newWidth = width;
                newHeight = height;
            }

            // The caller owns this new bitmap and must dispose it; the source image is not
            // disposed here.
            var resizedImage = new Bitmap(newWidth, newHeight);
            using (var graphics = Graphics.FromImage(resizedImage))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, 0, 0, newWidth, newHeight);
            }
            return resizedImage;
        }
    }
}
