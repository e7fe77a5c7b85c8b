using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace SharedLibrary
{
    public static class ScreenShot
    {
        /// <summary>
        /// Asks where to save, suggesting filename, and saves the element as drawn as a PNG image.
        /// </summary>
        public static void SaveScreenShotDialog(FrameworkElement element, string filename)
        {
            var dialog = new SaveFileDialog
            {
                Title = "Save Image",
                FileName = filename,
                DefaultExt = ".png",
                Filter = "PNG Images (*.png)|*.png",
                OverwritePrompt = true,
            };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            int width = (int)System.Math.Ceiling(element.ActualWidth);
            int height = (int)System.Math.Ceiling(element.ActualHeight);
            // Drawn through a brush, so the element's offset in its parent does not shift it.
            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                context.DrawRectangle(new VisualBrush(element), null, new Rect(0, 0, width, height));
            }
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream stream = File.Create(dialog.FileName))
            {
                encoder.Save(stream);
            }
        }
    }
}
