using BeSafePlus.Database;
using Device;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeSafePlus.Tests;

/// <summary>
/// Each test starts the app on a new stand-in phone with empty storage; what the phone and the app
/// print is kept in Output.
/// </summary>
public abstract class PhoneTest : IDisposable
{
    private readonly StringWriter _output = new();
    private readonly string _data = Directory.CreateTempSubdirectory("besafeplus-").FullName;

    protected PhoneTest()
    {
        Console.SetOut(TextWriter.Synchronized(_output));
        Phone = new Phone(_data);
    }

    protected Phone Phone { get; private set; }

    protected string Output => _output.ToString();

    protected static ILocalDatabase Database => IPlatformApplication.Current!.Services.GetRequiredService<ILocalDatabase>();

    /// <summary>
    /// The phone is turned off and on, and the app started again on the same storage.
    /// </summary>
    protected void Restart()
    {
        Phone.Dispose();
        Phone = new Phone(_data);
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

    public void Dispose()
    {
        Phone.Dispose();
        Directory.Delete(_data, true);
    }
}
