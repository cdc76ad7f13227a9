/*
 * Popup bound to an optional EditIdViewModel; tapping outside is disabled, and both OK and Cancel
 * simply close it without returning a result.
 */
using CommunityToolkit.Maui.Views;
using BeSafePlus.ViewModels;

namespace BeSafePlus.Views
{
    public partial class EditIdPopup : Popup
    {
        public EditIdPopup(string msg, EditIdViewModel vm = null)
        {
            InitializeComponent();
            CanBeDismissedByTappingOutsideOfPopup = false;
            // When no view model is passed, BindingContext stays null.
            BindingContext = vm;
        }

        private void OnOkClicked(object sender, EventArgs e)
        {
            Close();
        }

        private void OnCancelClicked(object sender, EventArgs e)
        {
            Close();
        }
    }
}
