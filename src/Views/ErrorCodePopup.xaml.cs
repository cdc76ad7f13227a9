/*
 * Shows a fixed error popup with no bound data; taps outside it are ignored and its OK button
 * closes it.
 */
using CommunityToolkit.Maui.Views;

namespace BeSafePlus.Views
{
    public partial class ErrorCodePopup : Popup
    {
        public ErrorCodePopup()
        { 
            InitializeComponent();
            CanBeDismissedByTappingOutsideOfPopup = false;
        }
        private void OnOkClicked(object sender, EventArgs e)
        {
            // Luk popup-vinduet
            Close();
        }
    }
}
