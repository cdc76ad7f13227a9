/*
 * Displays a caller-supplied message through bindings to its own SuccessMessage property, and a
 * tap outside cannot close it.
 */
using CommunityToolkit.Maui.Views;
using System;

namespace BeSafePlus.Views;

public partial class SuccessDailyGoalPopup : Popup
{
    public string SuccessMessage { get; set; }

    public SuccessDailyGoalPopup(string message)
    {
        InitializeComponent();

        SuccessMessage = message;

        // SuccessMessage has no change notification, so it must be set before BindingContext for
        // the binding to show it.
        BindingContext = this;
        CanBeDismissedByTappingOutsideOfPopup = false;
    }

    private void OnOkClicked(object sender, EventArgs e)
    {
        // Closes with no result value.
        Close();
    }
}
