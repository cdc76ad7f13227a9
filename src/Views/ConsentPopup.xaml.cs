/*
 * Asks the user to accept or decline in a popup that outside taps cannot close; the choice becomes
 * both the close result and UserAnswer.
 */
using CommunityToolkit.Maui.Views;

namespace BeSafePlus.Views
{
    public partial class ConsentPopup : Popup
    {
        /// <summary>
        /// Null until Accept or Decline is clicked.
        /// </summary>
        public bool? UserAnswer { get; private set; }

        public ConsentPopup()
        {
            InitializeComponent(); // Ensure XAML is loaded
            CanBeDismissedByTappingOutsideOfPopup = false;
        }

        private void OnAcceptClicked(object sender, EventArgs e)
        {
            UserAnswer = true;
            Close(UserAnswer);
        }

        private void OnDeclineClicked(object sender, EventArgs e)
        {
            UserAnswer = false;
            Close(UserAnswer);
        }
    }
}
