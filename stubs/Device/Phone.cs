// The stand-in phone: it starts the app as Android does (its application, then its launcher
// activity), shows what is on the screen and does what the phone's user, sensors, alarms and camera
// do. Each action returns once the work it set off has finished, or waits on a popup.
using System.Reflection;
using System.Text;
using Android.Hardware;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;
using StandIns;
using ZXing.Net.Maui.Controls;

namespace Device;

public sealed class Phone : IDisposable
{
    public const string AppAssembly = "BeSafePlus";
    private static readonly TimeSpan BusyLimit = TimeSpan.FromSeconds(60);

    public Phone(string dataDirectory = "device-data")
    {
        // A new process of the app starts without the message registrations of the one before.
        WeakReferenceMessenger.Default.Reset();
        AndroidSystem.Boot(Assembly.Load(AppAssembly), dataDirectory);
        AndroidSystem.Launch();
        WaitIdle();
    }

    private static Shell Shell => (Shell)Application.Current!.Windows[0].Page!;

    private static Popup? Popup => PopupExtensions.Newest;

    public void Dispose() => AndroidSystem.Shutdown();

    private static void WaitIdle()
    {
        if (!AndroidSystem.WaitIdle(BusyLimit))
            throw new TimeoutException("The app is still busy");
    }

    private static T OnMain<T>(Func<T> function)
    {
        T result = default!;
        AndroidSystem.Looper.Run(() => result = function());
        return result;
    }

    private static void Act(Action action)
    {
        AndroidSystem.Looper.Post(action);
        WaitIdle();
    }

    /// <summary>
    /// The current page, then the visible controls of the open popup, else of the page, then the
    /// flyout, the theme and the navigation bar.
    /// </summary>
    public string Screen() => OnMain(() =>
    {
        var text = new StringBuilder();
        var page = Shell.CurrentPage;
        text.AppendLine($"page: {Shell.CurrentState.Location} \"{(string.IsNullOrEmpty(page.Title) ? Shell.CurrentItem?.CurrentItem?.CurrentItem?.Title : page.Title)}\"");
        if (Popup is { } popup)
            text.AppendLine($"popup: {popup.GetType().Name}");
        foreach (var element in Visible((Element?)Popup ?? page))
            text.AppendLine("  " + Describe(element));
        var flyout = ((IShellController)Shell).GenerateFlyoutGrouping().SelectMany(g => g).OfType<BaseShellItem>();
        text.AppendLine("flyout: " + string.Join(" | ", flyout.Select(i => i.Title)));
        foreach (var element in Visible((Element)Shell.FlyoutFooter))
            text.AppendLine("  " + Describe(element));
        var bar = Platform.CurrentActivity?.Window?.NavigationBarColor;
        text.Append($"theme: {Application.Current!.UserAppTheme}, navigation bar: {bar?.ToString() ?? "default"}");
        return text.ToString();
    });

    /// <summary>
    /// The visible controls under root, in order; layouts and content views are looked into.
    /// </summary>
    private static IEnumerable<View> Visible(Element root)
    {
        if (root is VisualElement { IsVisible: false })
            yield break;
        if (root is View view && Describe(view) != null)
        {
            yield return view;
            yield break;
        }
        foreach (var child in ((IVisualTreeElement)root).GetVisualChildren().OfType<Element>())
            foreach (var control in Visible(child))
                yield return control;
    }

    private static string? Describe(View view) => view switch
    {
        Button b => $"button: {b.Text}" + (b.IsEnabled ? "" : " (disabled)"),
        Label l => $"label: {l.Text}" + (l.GestureRecognizers.Count > 0 ? " [tappable]" : ""),
        Switch s => $"switch: {string.Join(" / ", RowLabels(s))} [{(s.IsToggled ? "on" : "off")}]" + (s.IsEnabled ? "" : " (disabled)"),
        Entry e => $"entry: {e.Placeholder} = \"{e.Text}\"",
        RadioButton r => $"radio: {r.Content} [{(r.IsChecked ? "x" : " ")}]",
        Image i => $"image: {(i.Source as FileImageSource)?.File}",
        SKCanvasView c => $"drawn: {c.GetType().Name} {c.WidthRequest}x{c.HeightRequest}",
        CameraBarcodeReaderView v => $"camera: {(v.IsDetecting ? "detecting" : "paused")}",
        _ => null,
    };

    private static IEnumerable<string?> RowLabels(View control) =>
        ((IVisualTreeElement)control.Parent).GetVisualChildren().OfType<Label>().Select(l => l.Text);

    /// <summary>
    /// The first visible control that matches, in the popup, else on the page or in the flyout.
    /// </summary>
    private static T Find<T>(Func<View, bool> match, string what) where T : View
    {
        var roots = new Element?[] { Popup, Shell.CurrentPage, (Element)Shell.FlyoutFooter };
        return OnMain(() => roots.OfType<Element>().SelectMany(Visible).FirstOrDefault(match)) as T
            ?? throw new InvalidOperationException($"No {what} on screen");
    }

    /// <summary>
    /// Presses the visible button, tappable label or radio button with that text.
    /// </summary>
    public void Tap(string text)
    {
        var control = Find<View>(v => v switch
        {
            Button b => b.Text == text,
            Label l => l.Text == text && l.GestureRecognizers.Count > 0,
            RadioButton r => Equals(r.Content, text),
            _ => false,
        }, $"button, tappable label or radio button \"{text}\"");
        if (!control.IsEnabled)
            throw new InvalidOperationException($"\"{text}\" is disabled");
        Act(() =>
        {
            switch (control)
            {
                case Button button:
                    button.SendClicked();
                    break;
                case RadioButton radio:
                    radio.IsChecked = true;
                    break;
                default:
                    foreach (var tap in control.GestureRecognizers.OfType<TapGestureRecognizer>())
                        tap.Command?.Execute(tap.CommandParameter);
                    break;
            }
        });
    }

    /// <summary>
    /// Flips the switch in the row of that label.
    /// </summary>
    public void Toggle(string label)
    {
        var row = Find<Label>(v => v is Label l && l.Text == label && RowSwitch(l) != null, $"switch in the row of \"{label}\"");
        var toggle = RowSwitch(row)!;
        if (!toggle.IsEnabled)
            throw new InvalidOperationException($"The switch of \"{label}\" is disabled");
        Act(() => toggle.IsToggled = !toggle.IsToggled);
    }

    private static Switch? RowSwitch(Label label) => ((IVisualTreeElement)label.Parent).GetVisualChildren().OfType<Switch>().FirstOrDefault();

    /// <summary>
    /// Puts the text into the entry with that placeholder.
    /// </summary>
    public void Type(string placeholder, string text)
    {
        var entry = Find<Entry>(v => v is Entry e && e.Placeholder == placeholder, $"entry \"{placeholder}\"");
        Act(() => entry.Text = text);
    }

    /// <summary>
    /// Opens the visible flyout item with that title.
    /// </summary>
    public void Menu(string title)
    {
        var item = OnMain(() => ((IShellController)Shell).GenerateFlyoutGrouping().SelectMany(g => g).OfType<BaseShellItem>().FirstOrDefault(i => i.Title == title))
            ?? throw new InvalidOperationException($"No flyout item \"{title}\"");
        Act(() => ((IShellController)Shell).OnFlyoutItemSelected(item));
    }

    /// <summary>
    /// The step counter reports this many steps since boot.
    /// </summary>
    public void Steps(int sinceBoot) => Sense(SensorType.StepCounter, sinceBoot);

    /// <summary>
    /// The accelerometer reports (x, y, z), count times.
    /// </summary>
    public void Move(float x, float y, float z, int count = 1)
    {
        for (var i = 0; i < count; i++)
            Sense(SensorType.Accelerometer, x, y, z);
    }

    private static void Sense(SensorType type, params float[] values)
    {
        if (AndroidSystem.SensorChanged(type, values) == 0)
            throw new InvalidOperationException($"Nothing listens to the {type} sensor");
        WaitIdle();
    }

    public string Status() => AndroidSystem.Status();

    /// <summary>
    /// The scheduled alarm of that receiver goes off now.
    /// </summary>
    public void Fire(string receiver)
    {
        if (!AndroidSystem.FireAlarm(receiver))
            throw new InvalidOperationException($"No alarm is set for {receiver}");
        WaitIdle();
    }

    /// <summary>
    /// BOOT_COMPLETED goes to the receivers that ask for it; returns their names.
    /// </summary>
    public IReadOnlyList<string> Boot()
    {
        var receivers = AndroidSystem.SendBroadcast("android.intent.action.BOOT_COMPLETED");
        WaitIdle();
        return receivers;
    }

    /// <summary>
    /// The camera on screen sees the picture in the file; returns how many codes it found.
    /// </summary>
    public int Scan(string file)
    {
        var camera = Find<CameraBarcodeReaderView>(v => v is CameraBarcodeReaderView, "camera");
        using var frame = SKBitmap.Decode(file) ?? throw new InvalidOperationException($"{file} is no PNG or JPEG picture");
        var found = OnMain(() => camera.See(frame));
        WaitIdle();
        return found;
    }

    /// <summary>
    /// Writes each drawn view on the page as a PNG file in the folder; returns the files.
    /// </summary>
    public IReadOnlyList<string> Draw(string directory)
    {
        Directory.CreateDirectory(directory);
        var views = OnMain(() => Visible(Shell.CurrentPage).OfType<SKCanvasView>().ToList());
        var files = new List<string>();
        for (var i = 0; i < views.Count; i++)
        {
            var drawing = OnMain(() =>
            {
                views[i].InvalidateSurface();
                return views[i].Drawing;
            });
            if (drawing is null)
                continue;
            var file = Path.Combine(directory, $"{i + 1}-{views[i].GetType().Name}.png");
            using (var png = drawing.Encode(SKEncodedImageFormat.Png, 100))
                File.WriteAllBytes(file, png.ToArray());
            files.Add(file);
        }
        return files;
    }
}
