/*
 * Error popup that makes its constructor message available to bindings by acting as its own
 * binding context; outside taps are ignored.
 */
using CommunityToolkit.Maui.Views;

namespace BeSafePlus.Views
{
    public partial class ErrorProfilePopup : Popup
    {
        public string ErrorMessage { get; set; }
        
        public ErrorProfilePopup(string message)
        {
            InitializeComponent();
            
            ErrorMessage = message;
            // Assigned once ErrorMessage holds the message; later changes to that property send no
            // notification to bindings.
            BindingContext = this;
            
            CanBeDismissedByTappingOutsideOfPopup = false;
        }
        
        private void OnOkClicked(object sender, EventArgs e)
        {
            // Luk popup-vinduet
            Close();
        }
    }
    }   
