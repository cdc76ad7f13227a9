using CommunityToolkit.Maui.Views;

namespace BeSafePlus.Views;

public partial class InfoDailyGoalPopup : Popup
{
    public string InfoMessage { get; set; } // Holds the dynamic message

    public InfoDailyGoalPopup(string message)
    {
        InitializeComponent();
        // Must be assigned before BindingContext is set, because InfoMessage raises no change
        // notification.
        InfoMessage = message;

        // Set the Binding Context so the XAML can access `InfoMessage`
        BindingContext = this;
        // Only the OK button closes this popup.
        CanBeDismissedByTappingOutsideOfPopup = false;

    }

    private void OnOkClicked(object sender, EventArgs e)
    {
        Close();
    }
}
