// Stand-in of CommunityToolkit.Maui's popup: a content view shown over the page by ShowPopupAsync,
// whose task ends with the result given to Close.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using StandIns;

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

        /// <summary>
        /// The main thread's open operations once the popup is up, which then wait on the user;
        /// -1 until the work that showed it has returned.
        /// </summary>
        internal int OperationsWaiting { get; set; } = -1;

        public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

        public void Close(object? result = null)
        {
            lock (PopupExtensions.Shown)
                PopupExtensions.Shown.Remove(this);
            Result.TrySetResult(result);
        }
    }

    public static class PopupExtensions
    {
        internal static readonly List<Popup> Shown = new();

        /// <summary>
        /// The popup on top of the screen, if any.
        /// </summary>
        public static Popup? Newest
        {
            get
            {
                lock (Shown)
                    return Shown.LastOrDefault();
            }
        }

        public static Task<object?> ShowPopupAsync(this Page page, Popup popup)
        {
            popup.Parent = page;
            lock (Shown)
                Shown.Add(popup);
            AndroidSystem.Looper.Post(() => popup.OperationsWaiting = AndroidSystem.Looper.Operations);
            return popup.Result.Task;
        }
    }
}
