/*
 * Declares a contract for producing resized copies of images.
 */
using System.Drawing;

namespace ImageProcessLibrary
{
    public interface IImageProcessor
    {
        Image Resize(Image image, int width, int height, bool preserveAspectRatio = true);
    }
}
