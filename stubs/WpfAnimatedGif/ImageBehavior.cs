// Stand-in for WpfAnimatedGif (not served by the registry): only the two members that PrintServer's
// MainWindow calls. It plays a GIF's frames, each as it is stored, on an Image.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        private static readonly DependencyProperty FramesProperty =
            DependencyProperty.RegisterAttached("Frames", typeof(IList<BitmapFrame>), typeof(ImageBehavior));

        private static readonly DependencyProperty RepeatBehaviorProperty =
            DependencyProperty.RegisterAttached("RepeatBehavior", typeof(RepeatBehavior), typeof(ImageBehavior), new PropertyMetadata(new RepeatBehavior(1)));

        /// <summary>
        /// Shows the image and, where it is a GIF read from a URI, plays its frames.
        /// </summary>
        public static void SetAnimatedSource(Image image, ImageSource value)
        {
            image.Source = value;
            var bitmap = value as BitmapImage;
            image.SetValue(FramesProperty, bitmap?.UriSource == null ? null :
                new GifBitmapDecoder(bitmap.UriSource, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames);
            Animate(image);
        }

        public static void SetRepeatBehavior(Image image, RepeatBehavior value)
        {
            image.SetValue(RepeatBehaviorProperty, value);
            Animate(image);
        }

        private static void Animate(Image image)
        {
            var frames = (IList<BitmapFrame>)image.GetValue(FramesProperty);
            if (frames == null || frames.Count == 0)
            {
                image.BeginAnimation(Image.SourceProperty, null);
                return;
            }

            var animation = new ObjectAnimationUsingKeyFrames { RepeatBehavior = (RepeatBehavior)image.GetValue(RepeatBehaviorProperty) };
            TimeSpan time = TimeSpan.Zero;
            foreach (BitmapFrame frame in frames)
            {
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(frame, KeyTime.FromTimeSpan(time)));
                time += FrameDelay(frame);
            }
            animation.Duration = time;
            image.BeginAnimation(Image.SourceProperty, animation);
        }

        /// <summary>
        /// The frame's delay from its graphic control extension, in hundredths of a second; 100 ms
        /// where it has none.
        /// </summary>
        private static TimeSpan FrameDelay(BitmapFrame frame)
        {
            object delay = (frame.Metadata as BitmapMetadata)?.GetQuery("/grctlext/Delay");
            return TimeSpan.FromMilliseconds(delay is ushort hundredths && hundredths > 0 ? hundredths * 10 : 100);
        }
    }
}
