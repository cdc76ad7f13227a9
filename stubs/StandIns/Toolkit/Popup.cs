// Stand-in of CommunityToolkit.Maui's popup: a content view shown over the page by ShowPopupAsync,
// whose task ends with the result given to Close.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        internal TaskCompletionSource<object?> Result { get; } = new();

        public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

        public void Close(object? result = null)
        {
            PopupExtensions.Shown.Remove(this);
            Result.TrySetResult(result);
        }
    }

    public static class PopupExtensions
    {
        internal static readonly List<Popup> Shown = new();

        /// <summary>
        /// The popups on screen, the newest last.
        /// </summary>
        public static IReadOnlyList<Popup> OpenPopups => Shown;

        public static Task<object?> ShowPopupAsync(this Page page, Popup popup)
        {
            popup.Parent = page;
            Shown.Add(popup);
            return popup.Result.Task;
        }
    }
}
