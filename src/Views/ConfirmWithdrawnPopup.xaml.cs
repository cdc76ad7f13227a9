/*
 * A popup showing the given message that outside taps cannot close; OK closes it with no result.
 */
using CommunityToolkit.Maui.Views;

namespace BeSafePlus.Views
{
    public partial class ConfirmWithdrawnPopup : Popup
    {
        public string ConsentMessage { get; set; }

        public ConfirmWithdrawnPopup(string message)
        {
            InitializeComponent();
            ConsentMessage = message;
            // Comes after setting the message, since later changes to ConsentMessage would not
            // reach bindings.
            BindingContext = this;
            CanBeDismissedByTappingOutsideOfPopup = false;
        }

        private void OnOkClicked(object sender, EventArgs e)
        {
            Close();
        }
    }
}
