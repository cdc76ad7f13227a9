/*
 * Shows a caller-supplied message in a popup that only its OK button can close.
 */
using CommunityToolkit.Maui.Views;

namespace BeSafePlus.Views;

public partial class SuccessProfilePopup : Popup
{
	public string SuccessMessage {  get; set; }

	public SuccessProfilePopup(string message)
	{
		InitializeComponent();
		// Set before BindingContext because this plain property raises no change notification for
		// later updates.
		SuccessMessage = message;
		BindingContext = this;
		CanBeDismissedByTappingOutsideOfPopup = false;
		

	}
	private void OnOkClicked(object sender, EventArgs e)
	{
		Close();
	}
}
