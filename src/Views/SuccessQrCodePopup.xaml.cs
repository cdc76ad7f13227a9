/*
 * Shows a fixed popup that, when OK is tapped, closes itself and then moves the Shell back one
 * page.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;

namespace BeSafePlus.Views;

public partial class SuccessQrCodePopup : Popup
{
	public SuccessQrCodePopup()
	{
		InitializeComponent();
		CanBeDismissedByTappingOutsideOfPopup = false;
	}

    private async void OnOkClicked(object sender, EventArgs e)
    {
		Close();

        await Shell.Current.GoToAsync("..");
    }
}
