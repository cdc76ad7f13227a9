// Stand-in of Microcharts and Microcharts.Maui: chart entries, a bar chart and a line chart that
// draw their entries with SkiaSharp (bars or a line, labels, colours, scaled to MaxValue), shown by
// a ChartView.
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;

namespace Microcharts
{
    public class ChartEntry(float? value)
    {
        public float? Value { get; } = value;

        public string? Label { get; set; }

        public string? ValueLabel { get; set; }

        public SKColor Color { get; set; } = SKColors.Black;

        public SKColor TextColor { get; set; } = SKColors.Gray;

        public SKColor ValueLabelColor { get; set; } = SKColors.Black;
    }

    public enum Orientation
    {
        Horizontal,
        Vertical,
    }

    public enum LineMode
    {
        None,
        Spline,
        Straight,
    }

    public abstract class Chart
    {
        private float? _maxValue;

        public IEnumerable<ChartEntry> Entries { get; set; } = [];

        public SKColor BackgroundColor { get; set; } = SKColors.White;

        public SKColor LabelColor { get; set; } = SKColors.Gray;

        public float LabelTextSize { get; set; } = 16;

        public float ValueLabelTextSize { get; set; } = 16;

        /// <summary>
        /// The value drawn at the top of the chart; the largest entry when not set.
        /// </summary>
        public float MaxValue
        {
            get => _maxValue ?? Entries.Max(e => e.Value ?? 0);
            set => _maxValue = value;
        }

        protected virtual bool VerticalLabels => false;

        /// <summary>
        /// Each entry gets a column: its label at the bottom, its value label above its mark.
        /// </summary>
        public void Draw(SKCanvas canvas, int width, int height)
        {
            canvas.Clear(BackgroundColor);
            var entries = Entries.ToList();
            if (entries.Count == 0)
                return;
            using var labelFont = new SKFont(SKTypeface.Default, LabelTextSize);
            using var valueFont = new SKFont(SKTypeface.Default, ValueLabelTextSize);
            var labelSpace = VerticalLabels ? entries.Max(e => labelFont.MeasureText(e.Label ?? "")) : LabelTextSize;
            var bottom = height - labelSpace - 10;
            var top = ValueLabelTextSize + 10;
            var column = (float)width / entries.Count;
            var points = new List<SKPoint>();
            for (var i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                var share = MaxValue > 0 ? Math.Clamp((entry.Value ?? 0) / MaxValue, 0, 1) : 0;
                var point = new SKPoint(column * (i + 0.5f), bottom - share * (bottom - top));
                points.Add(point);
                DrawMark(canvas, entry, point, column, bottom);
                DrawText(canvas, entry.ValueLabel, point.X, point.Y - 5, valueFont, entry.ValueLabelColor, VerticalLabels);
                DrawText(canvas, entry.Label, point.X, height - 5, labelFont, entry.TextColor, VerticalLabels);
            }
            DrawLine(canvas, points);
        }

        protected abstract void DrawMark(SKCanvas canvas, ChartEntry entry, SKPoint point, float column, float bottom);

        protected virtual void DrawLine(SKCanvas canvas, List<SKPoint> points)
        {
        }

        private static void DrawText(SKCanvas canvas, string? text, float x, float y, SKFont font, SKColor color, bool vertical)
        {
            if (string.IsNullOrEmpty(text))
                return;
            using var paint = new SKPaint { Color = color, IsAntialias = true };
            canvas.Save();
            if (vertical)
                canvas.RotateDegrees(-90, x, y);
            canvas.DrawText(text, x, y, vertical ? SKTextAlign.Left : SKTextAlign.Center, font, paint);
            canvas.Restore();
        }
    }

    public class BarChart : Chart
    {
        public Orientation LabelOrientation { get; set; }

        protected override bool VerticalLabels => LabelOrientation == Orientation.Vertical;

        protected override void DrawMark(SKCanvas canvas, ChartEntry entry, SKPoint point, float column, float bottom)
        {
            using var paint = new SKPaint { Color = entry.Color, Style = SKPaintStyle.Fill };
            canvas.DrawRect(new SKRect(point.X - column * 0.35f, point.Y, point.X + column * 0.35f, bottom), paint);
        }
    }

    public class LineChart : Chart
    {
        public LineMode LineMode { get; set; } = LineMode.Spline;

        protected override void DrawMark(SKCanvas canvas, ChartEntry entry, SKPoint point, float column, float bottom)
        {
            using var paint = new SKPaint { Color = entry.Color, IsAntialias = true };
            canvas.DrawCircle(point, 6, paint);
        }

        protected override void DrawLine(SKCanvas canvas, List<SKPoint> points)
        {
            if (LineMode == LineMode.None)
                return;
            using var paint = new SKPaint { Color = Entries.First().Color, StrokeWidth = 3, Style = SKPaintStyle.Stroke, IsAntialias = true };
            // LineMode.Spline, the default, draws straight segments between neighbouring points in
            // this stub, so it gives the same line as Straight, unlike Microcharts, which draws a
            // curve through the points for Spline.
            for (var i = 1; i < points.Count; i++)
                canvas.DrawLine(points[i - 1], points[i], paint);
        }
    }
}

namespace Microcharts.Maui
{
    public class ChartView : SKCanvasView
    {
        private Chart? _chart;

        public ChartView()
        {
            PaintSurface += (_, e) => _chart?.Draw(e.Surface.Canvas, e.Info.Width, e.Info.Height);
        }

        public Chart? Chart
        {
            get => _chart;
            set
            {
                _chart = value;
                InvalidateSurface();
            }
        }
    }
}
