using BeSafePlus.Database;
using BeSafePlus.Models;
using Device;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using SQLite;
using ZXing;
using ZXing.Common;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeSafePlus.Tests;

/// <summary>
/// Each test starts the app on a new stand-in phone with empty storage; what the phone and the app
/// print is kept in Output.
/// </summary>
public abstract class PhoneTest : IDisposable
{
    private readonly StringWriter _output = new();

    protected PhoneTest()
    {
        Console.SetOut(TextWriter.Synchronized(_output));
        Phone = new Phone(Data);
    }

    protected string Data { get; } = Directory.CreateTempSubdirectory("besafeplus-").FullName;

    protected Phone Phone { get; private set; }

    protected string Output => _output.ToString();

    protected string Screen => Phone.Screen();

    protected static ILocalDatabase Database => IPlatformApplication.Current!.Services.GetRequiredService<ILocalDatabase>();

    /// <summary>
    /// The phone is turned off and on, and the app started again on the same storage.
    /// </summary>
    protected void Restart()
    {
        Phone.Dispose();
        Phone = new Phone(Data);
    }

    protected void ChoosePersonalUse()
    {
        Phone.Tap("Personlig Brug");
        Phone.Tap("OK");
    }

    protected void ChooseClinicalUse()
    {
        Phone.Tap("Klinisk Brug");
        Phone.Tap("Ja");
        Phone.Tap("OK");
    }

    protected void OpenSettings()
    {
        Phone.Menu("Indstillinger");
        Phone.Type("Indtast sikkerhedskode", "0202");
    }

    /// <summary>
    /// A day's steps as the app stored them on that day.
    /// </summary>
    protected static void StoreSteps(DateTime day, int steps)
    {
        using var connection = new SQLiteConnection(Path.Combine(FileSystem.AppDataDirectory, "BeSafePlus.db"));
        connection.Insert(new StepCount { Date = day.ToString("yyyy-MM-dd"), Steps = steps, StepGoal = 5000 });
    }

    /// <summary>
    /// Waits for what the app writes without awaiting it.
    /// </summary>
    protected static void WaitUntil(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            Thread.Sleep(50);
        Assert.True(condition());
    }

    protected string QrCode(string text)
    {
        var pixels = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 300, Height = 300 } }.Write(text);
        using var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888));
        System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
        var file = Path.Combine(Data, Guid.NewGuid() + ".png");
        using (var png = bitmap.Encode(SKEncodedImageFormat.Png, 100))
            File.WriteAllBytes(file, png.ToArray());
        return file;
    }

    protected static string? ReadQrCode(string file)
    {
        using var bitmap = SKBitmap.Decode(file).Copy(SKColorType.Bgra8888);
        return new BarcodeReaderGeneric().Decode(new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32))?.Text;
    }

    public void Dispose()
    {
        Phone.Dispose();
        Directory.Delete(Data, true);
    }
}
