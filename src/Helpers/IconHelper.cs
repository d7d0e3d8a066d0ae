using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PCOptimizer.Helpers;

public static class IconHelper
{
    /// <summary>
    /// Draws the app icon, a rounded accent square with a white lightning bolt, at size × size
    /// pixels.
    /// </summary>
    public static ImageSource CreateAppIcon(int size)
    {
        var visual = new DrawingVisual();
        using (var dc = visual.RenderOpen())
        {
            var bg = new LinearGradientBrush(Color.FromRgb(0x43, 0x61, 0xEE), Color.FromRgb(0x06, 0xD6, 0xA0), 45);
            dc.DrawRoundedRectangle(bg, null, new Rect(0, 0, size, size), size * 0.22, size * 0.22);

            // The bolt is laid out on a 10 × 10 grid and scaled to the icon.
            double u = size / 10.0;
            var bolt = new StreamGeometry();
            using (var g = bolt.Open())
            {
                g.BeginFigure(new Point(5.8 * u, 1.5 * u), true, true);
                g.PolyLineTo(new[]
                {
                    new Point(2.8 * u, 5.6 * u), new Point(4.8 * u, 5.6 * u), new Point(4.2 * u, 8.5 * u),
                    new Point(7.2 * u, 4.4 * u), new Point(5.2 * u, 4.4 * u),
                }, true, true);
            }
            dc.DrawGeometry(Brushes.White, null, bolt);
        }

        var bitmap = new RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        bitmap.Freeze();
        return bitmap;
    }
}
