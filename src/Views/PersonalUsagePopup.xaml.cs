/*
 * Notice popup that a tap outside cannot dismiss; pressing OK closes it and reports true to the
 * awaiting caller.
 */
using CommunityToolkit.Maui.Views;
using System;

namespace BeSafePlus.Views;

public partial class PersonalUsagePopup
{
    public PersonalUsagePopup()
    {
        InitializeComponent();
        CanBeDismissedByTappingOutsideOfPopup = false;
    }

    private void OnOkClicked(object sender, EventArgs e)
    {
        Close(true);
    }
}
