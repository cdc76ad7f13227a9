/*
 * Android launcher activity that does nothing on its own at creation. It waits for a
 * terms-accepted message with permissions set. It then makes sure a user record exists, asks for
 * any runtime permissions still missing, and starts the activity tracking service. The service
 * starts either at once, when nothing is missing, or from the permission result callback once
 * every requested permission is granted.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using BeSafePlus.Database;
using BeSafePlus.Messages;
using BeSafePlus.Platforms.Android;
using BeSafePlus.Platforms.Android.AndroidSensor;
using BeSafePlus.Platforms.Android.Scheduling;
using BeSafePlus.Platforms.Android.UI;
using BeSafePlus.Services.Interfaces;
using CommunityToolkit.Mvvm.Messaging;

namespace BeSafePlus;

/// <summary>
/// The listed configuration changes are delivered to the running activity instead of recreating it,
/// and SingleTop reuses the instance already on top of the stack.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
[IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https",DataHost = "besafeplus",AutoVerify = true)]
public class MainActivity : MauiAppCompatActivity
{
    private static readonly string[] RequiredPermissions =
        {
            Android.Manifest.Permission.ActivityRecognition,
            Android.Manifest.Permission.PostNotifications
        };

    private readonly ILocalDatabase? _localDatabase;
    private const int ActivityPermissionRequestCode = AndroidRequestCodes.ActivityRecoqnition;

    public MainActivity()
    {
        // Resolved from the MAUI service provider when the activity is constructed. It may be
        // null, in which case AppStartup skips user setup.
        _localDatabase = IPlatformApplication.Current?.Services?.GetService<ILocalDatabase>();
    }

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // A message with HasPermissions false is ignored, and each qualifying message runs the
        // whole startup again.
        WeakReferenceMessenger.Default.Register<BeSafeMessage.TermsAccepted>(this, (r, m) =>
        {
            if (m.HasPermissions)
            {
                AppStartup();
            }
        });
    }

    private async void AppStartup()
    {
        if (_localDatabase != null)
        {
            // SetUserId is called only when no user is stored, so repeated startups keep an
            // existing user.
            var user = await _localDatabase.GetUser();
            if (user == null)
            {
                await _localDatabase.SetUserId();
            }
        }

        var requiredPermissions = CheckPermissions();
        if (requiredPermissions.Length > 0)
        {
            RequestPermissions(requiredPermissions);
        }
        else
        {
            StartActivityTrackingService();
        }
    }

    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, 
        Permission[] grantResults)
    {
        base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

        // Results for any other request code are ignored. All over an empty grantResults array is
        // true, so an empty result also starts the service.
        if (requestCode == ActivityPermissionRequestCode)
        {
            if (grantResults.All(r => r == Permission.Granted))
            {
                StartActivityTrackingService();
            }
        }
    }

    private string[] CheckPermissions()
    {
        // Only the permissions not yet granted are returned, so an empty array means tracking can
        // start at once. The notification permission exists from API 33; before that it is never
        // granted, so it is not asked for.
        return RequiredPermissions.Where(permission => (permission != Android.Manifest.Permission.PostNotifications || OperatingSystem.IsAndroidVersionAtLeast(33))
            && CheckSelfPermission(permission) != Permission.Granted).ToArray();
    }

    private void RequestPermissions(string[] permissions)
    {
        // If permissions aren't explictitly declared < 29
        // this code won't ever be reached for SDK < 29
        if (OperatingSystem.IsAndroidVersionAtLeast(29))
        {
            RequestPermissions(permissions, ActivityPermissionRequestCode);
        }
    }

    private void StartActivityTrackingService()
    {
        // The IsRunning check skips the start while the service is already marked running.
        if (!ActivityTrackingService.IsRunning)
        {
            var serviceIntent = new Intent(this, typeof(ActivityTrackingService));

            // From API 26, a service started this way must be started as a foreground service.
            if (OperatingSystem.IsAndroidVersionAtLeast(26))
            {
                StartForegroundService(serviceIntent);
            }
            else
            {
                StartService(serviceIntent);
            }
        }
    }
}
