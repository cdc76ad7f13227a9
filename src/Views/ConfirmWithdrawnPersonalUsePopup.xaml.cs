/*
 * Shows a caller-supplied message in a popup that outside taps cannot dismiss; OK closes it
 * without a result.
 */
using CommunityToolkit.Maui.Views;

namespace BeSafePlus.Views
{
    public partial class ConfirmWithdrawnPersonalUsePopup : Popup
    {
        public string ConsentMessage { get; set; }

        public ConfirmWithdrawnPersonalUsePopup(string message)
        {
            InitializeComponent();
            ConsentMessage = message;
            // Assigned after the message, as ConsentMessage raises no change notice.
            BindingContext = this;
            CanBeDismissedByTappingOutsideOfPopup = false;
        }

        private void OnOkClicked(object sender, EventArgs e)
        {
            Close();
        }
    }
}
