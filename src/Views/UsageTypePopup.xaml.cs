using CommunityToolkit.Maui.Views;
using System;


namespace BeSafePlus.Views;

public partial class UsageTypePopup : Popup
{
	public UsageTypePopup()
	{
		InitializeComponent();
		// The popup can only close through a button, so the caller always receives one of the two
		// strings, never null.
		CanBeDismissedByTappingOutsideOfPopup = false;

	}
	private void OnClinicalClicked(object sender, EventArgs e)
	{
		// Close the popup and return the result
		Close("Klinisk brug");
	}

	private void OnPersonalClicked(object sender, EventArgs e)
	{
		// Close the popup and return the result
		Close("Personlig brug");
	}
}
