/*
 * Draws a circular progress ring with SkiaSharp: a light gray full circle, with a blue arc on top
 * whose sweep is Progress times 360 degrees, starting at the top. Progress is a bindable property.
 * Each change invalidates the surface, which raises PaintSurface and redraws the ring through
 * OnPaintSurface.
 */
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace BeSafePlus.Drawables
{
    public class RadialProgressDrawable : SKCanvasView
    {
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(
            propertyName: nameof(Progress),
            returnType: typeof(float),
            declaringType: typeof(RadialProgressDrawable),
            defaultValue: 0f,
            propertyChanged: OnProgressChanged);

        public float Progress
        {
            get => (float)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        public RadialProgressDrawable()
        {
            PaintSurface += OnPaintSurface;
        }

        /// <summary>
        /// Static callback registered in ProgressProperty; it asks for a redraw on every value
        /// change of any instance.
        /// </summary>
        private static void OnProgressChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((RadialProgressDrawable)bindable).InvalidateSurface();
        }

        private void OnPaintSurface(object? sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            canvas.Save();
            canvas.Clear(SKColors.Transparent);

            var width = e.Info.Width;
            var height = e.Info.Height;
            // Radius is 95% of half the shorter side; for a 200x300 surface that gives 100 * 0.95
            // = 95 pixels.
            var radius = Math.Min(width, height) / 2f * 0.95f;
            // Integer division before conversion, so a width of 201 gives a center X of 100.
            var center = new SKPoint(width / 2, height / 2);

            // Draw background circle (gray)
            using (var paint = new SKPaint())
            {
                paint.Color = SKColors.LightGray;
                paint.IsAntialias = true;
                paint.StrokeWidth = 30;
                paint.Style = SKPaintStyle.Stroke;
                canvas.DrawCircle(center, radius, paint);
            }

            // Draw progress arc (blue)
            using (var paint = new SKPaint())
            {
                paint.Color = SKColors.Blue;
                paint.IsAntialias = true;
                paint.StrokeWidth = 40;
                paint.Style = SKPaintStyle.Stroke;
                paint.StrokeCap = SKStrokeCap.Round;
                // Progress is read as a fraction: 0.25 gives a 90 degree sweep and 1 a full ring.
                // The value is not clamped here.
                float sweepAngle = 360 * Progress;

                // The start angle of -90 degrees puts the arc's start at twelve o'clock, and a
                // positive sweep runs clockwise in Skia's y-down coordinates. False draws the arc
                // without lines to the center.
                canvas.DrawArc(new SKRect(center.X - radius, center.Y - radius, center.X + radius, center.Y + radius), -90, sweepAngle, false, paint);
            }
            // Pairs with the Save at the start of the paint, returning the canvas to its state
            // before this drawing.
            canvas.Restore();
        }
    }
}
