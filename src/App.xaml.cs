/*
 * Builds the root shell with the injected settings view model, picks the light or dark theme from
 * a stored preference, and asks the settings page to refresh whenever shell navigation lands on a
 * settings route.
 */
using BeSafePlus.ViewModels;

namespace BeSafePlus
{
    public partial class App : Application
    {
        private readonly SettingsViewModel _settingsViewModel;

        public App(SettingsViewModel settingsViewModel)
        {
            InitializeComponent();

            _settingsViewModel = settingsViewModel;

            MainPage = new AppShell(_settingsViewModel);

            // The "DarkMode" preference defaults to true, so a fresh install with nothing stored
            // starts in the dark theme.
            if (Preferences.Default.Get("DarkMode", true)) 
            {
                UserAppTheme = AppTheme.Dark;
            }
            else
            {
                UserAppTheme = AppTheme.Light;
            }

            // Shell.Current stays null until the app has a window, so the AppShell set as MainPage
            // above is subscribed to directly.
            ((AppShell)MainPage).Navigated += OnShellNavigated;
        }

        private void OnShellNavigated(object sender, ShellNavigatedEventArgs e)
        {
            // Both checks ignore case, so a location such as "//SettingsPage" matches either test.
            if (e.Current.Location.OriginalString.Contains("settings", StringComparison.OrdinalIgnoreCase) ||
                e.Current.Location.OriginalString.Contains("SettingsPage", StringComparison.OrdinalIgnoreCase))
            {
                // Only refreshes when the page now shown really is a SettingsPage.
                if (Shell.Current.CurrentPage is SettingsPage settingsPage)
                {
                    settingsPage.ForceRefresh();
                }
            }
        }

        protected override void OnAppLinkRequestReceived(Uri uri) // Web
        {
            base.OnAppLinkRequestReceived(uri);
        }


    }
}
