/*
 * Shows a scanned token in a popup that tapping outside cannot dismiss, and reports try-again as
 * true or cancel as false through PopupResult before closing.
 */
using CommunityToolkit.Maui.Views;

namespace BeSafePlus.Views;

public partial class ErrorQrCodePopup : Popup
{
    public event EventHandler<bool>? PopupResult;

    public ErrorQrCodePopup(string scannedToken)
    {
        InitializeComponent();
        CanBeDismissedByTappingOutsideOfPopup = false;
        TokenTextLabel.Text = scannedToken;
    }

    private void OnTryAgainClicked(object sender, EventArgs e)
    {
        PopupResult?.Invoke(this, true);
        Close();
    }

    private async void OnCancelClicked(object sender, EventArgs e)
    {
        PopupResult?.Invoke(this, false);
        Close();
        // After the popup closes, cancel also leaves the current page by navigating one Shell
        // level up.
        await Shell.Current.GoToAsync("..");
    }
}
