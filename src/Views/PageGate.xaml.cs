/*
 * Guards the settings page behind a four-character code typed into an entry. Longer input is cut
 * to four characters, and a full entry either clears and opens settings or shows an error popup
 * before clearing.
 */
using CommunityToolkit.Maui.Views;
namespace BeSafePlus.Views;
public partial class PageGate : ContentPage
{
    public PageGate()
    {
        InitializeComponent();
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();
    }
    private async void CodeEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (e.NewTextValue.Length > 4)
        {
            // Setting Text raises TextChanged again with the trimmed value, which the
            // four-character branch then checks.
            CodeEntry.Text = e.NewTextValue.Substring(0, 4);
            return;
        }
        if (e.NewTextValue.Length == 4)
        {
            string correctCode = "0202";
            if (e.NewTextValue == correctCode)
            {
                // Correct code entered
                CodeEntry.Text = string.Empty; 
                await Shell.Current.GoToAsync ("//SettingsPage");
            }
            else
            {
                // wrong code entered
                var popup = new ErrorCodePopup();
                await this.ShowPopupAsync(popup);
                // Clearing waits until the popup task completes.
                CodeEntry.Text = string.Empty;
            }
        }
    }
}
