/*
 * Decides, each time the page appears, whether the step UI can start or the user must first pick a
 * usage type and accept terms. Two stored preferences carry that state between launches: an
 * acceptance flag and the chosen usage string. Returning users go straight to the step display.
 * New users get a usage popup, then either one information popup ("Personlig brug") or repeating
 * consent, permission and exit popups ("Klinisk brug"). Every accepted path ends by starting the
 * view model's step UI and sending a TermsAccepted message.
 */
using BeSafePlus.ViewModels;
using BeSafePlus.Messages;
using CommunityToolkit.Mvvm.Messaging;
using BeSafePlus.Views;
using CommunityToolkit.Maui.Views;
using BeSafePlus.Services;

namespace BeSafePlus;
public partial class MainPage : ContentPage
{
    private readonly MainViewModel _vm;

    /// <summary>
    /// Set to true only after the personal popup closes or the consent popup returns true.
    /// </summary>
    private const string ToSPreference = "AcceptedTerms";

    /// <summary>
    /// Holds the exact popup string, compared below against "Klinisk brug" and "Personlig brug".
    /// </summary>
    private const string UsageTypePreference = "SelectedUsageType";

    public MainPage( MainViewModel vm )
    {
        InitializeComponent();
        BindingContext = vm;
        _vm = vm;
    }



    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The goal is read again, so a goal saved in the settings shows here.
        await _vm.LoadStepGoal();
        bool hasAcceptedTerms = Preferences.Default.Get( ToSPreference, false );
        string usageType = Preferences.Default.Get( UsageTypePreference, string.Empty );

        if ( hasAcceptedTerms )
        {
            // Clinical use hides distance and calories whatever the stored toggles say.
            if ( usageType == "Klinisk brug" )
            {
                _vm.IsDistanceVisible = false;
                _vm.IsCaloriesVisible = false;
            }
            else
            {
                _vm.IsDistanceVisible = Preferences.Get( "IsDistanceEnabled", false );
                _vm.IsCaloriesVisible = Preferences.Get( "IsCaloriesEnabled", false );
            }

            _vm.StartStepUI();
            WeakReferenceMessenger.Default.Send( new BeSafeMessage.TermsAccepted( true ) );
            return;
        }

        var popup = new UsageTypePopup();
        var result = await this.ShowPopupAsync( popup );

        // A dismissed popup gives no string, so nothing is stored and the popup shows again on the
        // next appearance.
        if ( result is string selection )
        {
            Preferences.Default.Set( UsageTypePreference, selection );

            if ( selection == "Personlig brug" )
            {
                _vm.IsDistanceVisible = Preferences.Get( "IsDistanceEnabled", false );
                _vm.IsCaloriesVisible = Preferences.Get( "IsCaloriesEnabled", false );

                var personalPopup = new PersonalUsagePopup();
                await this.ShowPopupAsync( personalPopup );

                // Stored whatever the personal popup returned, since its result is not read.
                Preferences.Default.Set( ToSPreference, true );
                WeakReferenceMessenger.Default.Send( new BeSafeMessage.TermsAccepted( true ) );

                _vm.StartStepUI();
            }
            else if ( selection == "Klinisk brug" )
            {
                bool accepted = Preferences.Default.Get( ToSPreference, false );
                // While-løkke, der fortsætter med at vise ConsentPopup, indtil brugeren har accepteret
                while ( !accepted ) // In english: While the user has not accepted the terms. 
                {
                    var firstResult = await this.ShowPopupAsync( new ConsentPopup() );

                    if ( firstResult is bool b && b )
                    {
                        accepted = true;
                        Preferences.Default.Set( ToSPreference, accepted );

                        bool? permissionResult = null;
                        // Only a result of true ends this loop; false, null or any other value
                        // shows the permission popup again.
                        while ( !permissionResult.GetValueOrDefault() )
                        {
                            var secondResult = await this.ShowPopupAsync( new PermissionGrantedPopup() );

                            if ( secondResult is bool b2 && b2 )
                                permissionResult = true;
                        }

                        WeakReferenceMessenger.Default.Send( new BeSafeMessage.TermsAccepted( accepted ) );
                        _vm.StartStepUI();
                    }

                    else
                    {
                        bool? exitResult = null;
                        // Any non-bool result reshows the exit popup; either bool ends the loop.
                        while ( !exitResult.HasValue )
                        {
                            var popupResult = await this.ShowPopupAsync( new ExitPopup() );
                            if ( popupResult is bool b3 )
                                exitResult = b3;
                        }

                        // True clears both keys, so the next launch asks for the usage type again.
                        // False leaves accepted false, so the outer loop shows the consent popup
                        // again.
                        if ( exitResult.GetValueOrDefault() )
                        {
                            Preferences.Default.Remove( UsageTypePreference );
                            Preferences.Default.Remove( ToSPreference );


                            System.Environment.Exit( 0 );
                        }

                    }
                }

            }
        }
    }



    /// <summary>
    /// Only the base behaviour runs; no state is saved or released here.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();

    }
}
