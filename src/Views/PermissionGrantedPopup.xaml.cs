/*
 * Modal confirmation popup that a tap outside cannot dismiss; its OK handler closes it with result
 * true.
 */
using CommunityToolkit.Maui.Views;
using System;

namespace BeSafePlus.Views;

public partial class PermissionGrantedPopup
{
    public PermissionGrantedPopup()
    {
        InitializeComponent();
        CanBeDismissedByTappingOutsideOfPopup = false;
    }

    private void OnOkClicked(object sender, EventArgs e)
    {
        Close(true);
    }
}
