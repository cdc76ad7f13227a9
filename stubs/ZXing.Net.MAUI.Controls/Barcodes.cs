// Stand-in of ZXing.Net.Maui: the generator view draws its Value as a QR code and the camera
// reader view decodes the frames its camera sees, both with ZXing.Net.
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;
using ZXing.Common;
using ZXing.Net.Maui;

namespace ZXing.Net.Maui
{
    /// <summary>
    /// Only the QR format is declared in this stub, whereas the BarcodeFormat enum of
    /// ZXing.Net.Maui lists many barcode formats.
    /// </summary>
    [Flags]
    public enum BarcodeFormat
    {
        QrCode = 0x800,
    }

    public enum CameraLocation
    {
        Rear,
        Front,
    }

    public class BarcodeReaderOptions
    {
        public BarcodeFormat Formats { get; set; }

        public bool AutoRotate { get; set; }

        public bool Multiple { get; set; }

        public bool TryHarder { get; set; }

        public bool TryInverted { get; set; }
    }

    public class BarcodeResult(string value)
    {
        public string Value { get; } = value;
    }

    public class BarcodeDetectionEventArgs(BarcodeResult[] results) : EventArgs
    {
        public BarcodeResult[] Results { get; } = results;
    }
}

namespace ZXing.Net.Maui.Controls
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
    }

    public class CameraBarcodeReaderView : View
    {
        public BarcodeReaderOptions Options { get; set; } = new();

        public bool IsDetecting { get; set; } = true;

        public bool IsTorchOn { get; set; }

        public CameraLocation CameraLocation { get; set; }

        public event EventHandler<BarcodeDetectionEventArgs>? BarcodesDetected;

        /// <summary>
        /// The camera sees the frame: while detecting, the codes found in it of the formats asked
        /// for are reported. Returns how many were found.
        /// </summary>
        public int See(SKBitmap frame)
        {
            if (!IsDetecting)
                return 0;
            using var bgra = frame.Copy(SKColorType.Bgra8888);
            var reader = new BarcodeReaderGeneric
            {
                AutoRotate = Options.AutoRotate,
                Options = new DecodingOptions
                {
                    TryHarder = Options.TryHarder,
                    TryInverted = Options.TryInverted,
                    PossibleFormats = Options.Formats.HasFlag(BarcodeFormat.QrCode) ? [ZXing.BarcodeFormat.QR_CODE] : [],
                },
            };
            var source = new RGBLuminanceSource(bgra.Bytes, bgra.Width, bgra.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
            var found = Options.Multiple ? reader.DecodeMultiple(source) ?? [] : reader.Decode(source) is { } one ? [one] : [];
            if (found.Length > 0)
                BarcodesDetected?.Invoke(this, new BarcodeDetectionEventArgs(found.Select(r => new BarcodeResult(r.Text)).ToArray()));
            return found.Length;
        }
    }

    public class BarcodeGeneratorView : SKCanvasView
    {
        private string? _value;

        public BarcodeGeneratorView()
        {
            PaintSurface += (_, e) => Draw(e.Surface.Canvas, e.Info.Width, e.Info.Height);
        }

        public string? Value
        {
            get => _value;
            set
            {
                _value = value;
                InvalidateSurface();
            }
        }

        public BarcodeFormat Format { get; set; }

        public Color ForegroundColor { get; set; } = Colors.Black;

        public int BarcodeMargin { get; set; }

        private void Draw(SKCanvas canvas, int width, int height)
        {
            canvas.Clear(ToSkia(BackgroundColor ?? Colors.White));
            // In this stub only QR codes are drawn, so any other Format leaves just the cleared
            // background, whereas the generator view of ZXing.Net.Maui also renders the other
            // formats it lists.
            if (string.IsNullOrEmpty(Value) || !Format.HasFlag(BarcodeFormat.QrCode))
                return;
            var hints = new Dictionary<EncodeHintType, object> { [EncodeHintType.MARGIN] = BarcodeMargin };
            var matrix = new QrCode.QRCodeWriter().encode(Value, ZXing.BarcodeFormat.QR_CODE, width, height, hints);
            using var paint = new SKPaint { Color = ToSkia(ForegroundColor) };
            for (var y = 0; y < matrix.Height; y++)
                for (var x = 0; x < matrix.Width; x++)
                    if (matrix[x, y])
                        canvas.DrawRect(x, y, 1, 1, paint);
        }

        private static SKColor ToSkia(Color color) =>
            new((byte)(color.Red * 255), (byte)(color.Green * 255), (byte)(color.Blue * 255), (byte)(color.Alpha * 255));
    }
}
