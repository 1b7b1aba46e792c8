// Stand-in for SkiaSharp.Views.Forms (not served here): the canvas view draws on a real SkiaSharp raster
// surface each time it is invalidated, and keeps the picture it drew.
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) { Surface = surface; Info = info; }
    }

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public SKImage Imagen { get; private set; }

        public void InvalidateSurface()
        {
            var info = new SKImageInfo(WidthRequest > 0 ? (int)WidthRequest * 3 : 1080, HeightRequest > 0 ? (int)HeightRequest * 3 : 720);
            using var superficie = SKSurface.Create(info);
            PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(superficie, info));
            Imagen?.Dispose();
            Imagen = superficie.Snapshot();
        }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
            => new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
