/*
 * Shows or hides two optional shell tabs, activity history and profile. Each tab's section is
 * built once in the constructor and then added to or removed from Items. Messenger registrations
 * apply later changes, and a direct call with the stored setting applies the value present at
 * startup.
 */
using BeSafePlus.Messages;
using BeSafePlus.ViewModels;
using BeSafePlus.Views;
using CommunityToolkit.Mvvm.Messaging;

namespace BeSafePlus;

public partial class AppShell : Shell
{
    private readonly SettingsViewModel _settingsViewModel;

    /// <summary>
    /// Preference key for the usage type that UpdateProfileTab compares against "Personlig brug".
    /// </summary>
    public const string UsageTypePreference = "SelectedUsageType";



    public AppShell(SettingsViewModel svm)
    {
        InitializeComponent();
        _settingsViewModel = svm;
        BindingContext = _settingsViewModel;

        Routing.RegisterRoute(nameof(QrScannerPage), typeof(QrScannerPage));

        // The section is kept in a field so that the same instance is added and removed each time;
        // the Contains checks depend on that reference.
        _activityHistorySection = new ShellSection()
        {
            Title = "Aktivitetshistorik",
            Icon = "activityhistory.png",
            Route = "ActivityHistory"
        }; _activityHistorySection.Items.Add(new ShellContent()
        {
            Title = "Aktivitetshistorik",
            ContentTemplate = new DataTemplate(typeof(ActivityHistoryPage))
        });

        WeakReferenceMessenger.Default.Register<ActivityHistoryChangedMessage>(this, (r, msg) =>
        {
            UpdateActivityHistoryTab(msg.IsEnabled);
        });

        // The message handler only sees later changes, so the current setting is applied here
        // once.
        UpdateActivityHistoryTab(_settingsViewModel.IsActivityHistoryEnabled);

        _profileSection = new ShellSection()
        {
            Title = "Profil",
            Icon = "profile.png",
            Route = "Profile"
        };
        _profileSection.Items.Add(new ShellContent()
        {
            Title = "Profil",
            ContentTemplate = new DataTemplate(typeof(ProfilePage))
        });
        WeakReferenceMessenger.Default.Register<BeSafeMessage.TermsAccepted>(this, (r, msg) =>
        {
            UpdateProfileTab(msg.HasPermissions);
        });
        // Terms count as not accepted when nothing is stored, so the profile tab starts hidden.
        var acceptedTerms = Preferences.Default.Get("AcceptedTerms", false);
        UpdateProfileTab(acceptedTerms);
    }

    private ShellSection _activityHistorySection;
    private ShellSection _profileSection;




    /// <summary>
    /// The Contains guards make repeated calls with the same value harmless: no duplicate tab and
    /// no removal of a tab that is absent.
    /// </summary>
    private void UpdateActivityHistoryTab(Boolean isEnabled)
    {
        if (isEnabled)
        {
            if (!Items.Contains(_activityHistorySection))
            {
                Items.Add(_activityHistorySection);
            }
        }
        else
        {
            if (Items.Contains(_activityHistorySection))
            {
                Items.Remove(_activityHistorySection);
            }
        }
    }

    private void UpdateProfileTab(Boolean isEnabled)
    {
        var usageType = Preferences.Default.Get<string>(UsageTypePreference, string.Empty);
        // The tab is added only for an exact "Personlig brug" match with isEnabled true. When the
        // usage type matches but isEnabled is false, neither branch runs, so a tab already shown
        // stays.
        if (usageType == "Personlig brug" && isEnabled)
        {
            if (!Items.Contains(_profileSection))
            {
                Items.Add(_profileSection);
            }
        }
        else if (usageType != "Personlig brug" && Items.Contains(_profileSection))
        {
            Items.Remove(_profileSection);
        }
    }


}
