using CommunityToolkit.Maui.Views;

namespace BeSafePlus.Views;

public partial class ExitPopup : Popup
{
    /// <summary>
    /// Stays null until a button is pressed, since tapping outside cannot dismiss the popup.
    /// </summary>
    public bool? UserAnswer { get; private set; } = null; // Default value

    public ExitPopup()
    {
        InitializeComponent();
        CanBeDismissedByTappingOutsideOfPopup = false; // Prevent closing by tapping outside
    }

    private void OnExitClicked(object sender, EventArgs e)
    {
        UserAnswer = true;
        // The same value is passed as the popup's result for awaiting callers.
        Close(UserAnswer); // Close popup and return `true`
    }

    private void OnCancelClicked(object sender, EventArgs e)
    {
        UserAnswer = false;
        Close(UserAnswer); // Close popup and return `false`
    }
}
