/*
 * Colors the Android navigation bar to match the app theme: black in dark mode, a fixed custom
 * color otherwise. On API 30 and later it also sets the bar's icon appearance.
 */
using Android.Views;
using BeSafePlus.Services;

namespace BeSafePlus.Platforms.Android.UI
{
    public class UIService : IUIService
    {
        public void ApplyTheme(bool isDarkMode)
        {
            var window = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity?.Window;
            var blackColor = global::Android.Graphics.Color.Black;
            var customColorHex = "#F3F6F4";
            var customColor = global::Android.Graphics.Color.ParseColor(customColorHex);

            // Coloring needs API 21. With no current activity there is no window, and nothing
            // changes.
            if (window != null && (int)global::Android.OS.Build.VERSION.SdkInt >= 21)
            {
                var colorToSet = isDarkMode ? blackColor : customColor;
                window.SetNavigationBarColor(colorToSet);

                // Below API 30 only the color is set, and the icon appearance is left as it is.
                if ((int)global::Android.OS.Build.VERSION.SdkInt >= 30)
                {
                    var controller = window.InsetsController;
                    if (controller is not null)
                    {
                        // The mask selects only the light-navigation-bar flag. An appearance of 0
                        // clears it, giving light icons on black; setting it gives dark icons on
                        // the custom color.
                        var mask = (int)WindowInsetsControllerAppearance.LightNavigationBars;
                        var appearance = isDarkMode? 0: (int)WindowInsetsControllerAppearance.LightNavigationBars;
                        controller.SetSystemBarsAppearance(appearance, mask);
                    }
                }
            }
        }
    }
}
