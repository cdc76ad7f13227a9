// Stand-in of SkiaSharp.Views.Maui: a canvas view that draws, through its PaintSurface handlers,
// with SkiaSharp onto a surface of the view's requested size when it is invalidated.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace SkiaSharp.Views.Maui
{
    public class SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) : EventArgs
    {
        public SKSurface Surface { get; } = surface;

        public SKImageInfo Info { get; } = info;
    }
}

namespace SkiaSharp.Views.Maui.Controls
{
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs>? PaintSurface;

        /// <summary>
        /// What the view drew last, or null while it has no size.
        /// </summary>
        public SKImage? Drawing { get; private set; }

        public void InvalidateSurface()
        {
            var info = new SKImageInfo((int)WidthRequest, (int)HeightRequest);
            if (info.Width <= 0 || info.Height <= 0)
                return;
            using var surface = SKSurface.Create(info);
            PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            Drawing = surface.Snapshot();
        }
    }
}

namespace SkiaSharp.Views.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
    }
}
