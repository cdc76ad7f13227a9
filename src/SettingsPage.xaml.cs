using System;
using System.Linq;
using BeSafePlus.Database;
using BeSafePlus.ViewModels;
using Microsoft.Maui.Controls;

namespace BeSafePlus;

public partial class SettingsPage : ContentPage
{
    private ILocalDatabase _localDatabase;

    public SettingsPage(SettingsViewModel vm, ILocalDatabase localDatabase)
    {
        InitializeComponent();
        BindingContext = vm;
        _localDatabase = localDatabase;
        SetUserId();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        SetUserId();
        // Opdater synligheden af usage type valg baseret på samtykkestatus.
        if (BindingContext is SettingsViewModel vm)
        {
            vm.UpdateUsageTypeVisibility();
        }
    }

    /// <summary>
    /// This lets code outside the page lifecycle refresh the ID and the usage-type visibility the
    /// same way OnAppearing does.
    /// </summary>
    public void ForceRefresh()
    {
        SetUserId();
        if (BindingContext is SettingsViewModel vm)
        {
            vm.UpdateUsageTypeVisibility();
        }
    }

    /// <summary>
    /// This is async void and runs from both the constructor and OnAppearing. The labels update
    /// after the database lookup finishes. Nothing is shown if there is no user.
    /// </summary>
    internal async void SetUserId()
    {
        var user = await _localDatabase.GetUser();

        if (user != null)
        {
            // When AltId is set, it takes priority over the numeric Id for both the label and the
            // QR code.
            if (string.IsNullOrEmpty(user.AltId))
            {
                // The label spaces out the characters for easier reading, e.g. 1234 is shown as "1
                // 2 3 4". The barcode gets the unspaced value.
                UserIdLabel.Text = string.Join(" ", user.Id.ToString().ToCharArray());
                userBarcode.Value = $"{user.Id}";
            }
            else
            {
                UserIdLabel.Text = string.Join(" ", user.AltId.ToCharArray());
                userBarcode.Value = user.AltId ?? "";
            }
        }
    }
    
    // TEXT ENTRY VALIDATION
    private void OnNameEntryTextChanged(object sender, TextChangedEventArgs e)
    {
        // Letters are filtered first, so spaces left by removed characters also collapse, e.g. "A1
        // B" becomes "A B".
        Entry entry = (Entry)sender;
        // Behold kun bogstaver og mellemrum.
        string filtered = new string(e.NewTextValue.Where(c => char.IsLetter(c) || c == ' ').ToArray());
        // Kollapser flere mellemrum til ét.
        filtered = System.Text.RegularExpressions.Regex.Replace(filtered, @"\s+", " ");
        // Begræns til 25 tegn.
        if (filtered.Length > 25)
            filtered = filtered.Substring(0, 25);
        // Assigning entry.Text fires TextChanged again, so this check stops the loop once the text
        // is already filtered. Filtering the text a second time gives the same result.
        if (entry.Text != filtered)
            entry.Text = filtered;
    }

    /// <summary>
    /// Only digits are kept, with at most 3 of them and one leading zero removed, so "05" becomes
    /// "5". A lone "0" is blanked.
    /// </summary>
    private void OnAgeEntryTextChanged(object sender, TextChangedEventArgs e)
    {
        Entry entry = (Entry)sender;
        string text = e.NewTextValue;

        // Behold kun cifre.
        text = new string(text.Where(char.IsDigit).ToArray());
        // Begræns til maksimum 3 cifre.
        if (text.Length > 3)
            text = text.Substring(0, 3);
        // Fjern ledende nul, hvis der er flere cifre.
        if (text.StartsWith("0") && text.Length > 1)
            text = text.Substring(1);
        // Hvis den resulterende tekst kun er "0", vis tom entry.
        if (text == "0")
            text = "";
        if (entry.Text != text)
            entry.Text = text;
    }

    /// <summary>
    /// This follows the same rules as age: 1 to 3 digits and never a lone zero.
    /// </summary>
    private void OnHeightEntryTextChanged(object sender, TextChangedEventArgs e)
    {
        Entry entry = (Entry)sender;
        string text = e.NewTextValue;

        text = new string(text.Where(char.IsDigit).ToArray());
        if (text.Length > 3)
            text = text.Substring(0, 3);
        if (text.StartsWith("0") && text.Length > 1)
            text = text.Substring(1);
        if (text == "0")
            text = "";
        if (entry.Text != text)
            entry.Text = text;
    }

    private void OnWeightEntryTextChanged(object sender, TextChangedEventArgs e)
    {
        Entry entry = (Entry)sender;
        string text = e.NewTextValue;

        // Hvis teksten starter med "." eller "," konverter til "0." eller "0,"
        if (text.StartsWith(".") || text.StartsWith(","))
            text = "0" + text;

        // Behold kun cifre, punktum og komma.
        text = new string(text.Where(c => char.IsDigit(c) || c == '.' || c == ',').ToArray());

        // Hvis der er flere end ét forekomst af skilletegn, fjern det sidste skilletegn og resten
        if (text.Count(c => c == '.' || c == ',') > 1)
        {
            // This removes everything from the last separator on, so "1.2." becomes "1.2".
            int lastSeparatorIndex = text.LastIndexOf('.') == text.Length - 1 ? text.LastIndexOf('.') : text.LastIndexOf(',');
            if (lastSeparatorIndex >= 0)
                text = text.Remove(lastSeparatorIndex);
        }

        // Hvis der er en decimal, begræns til maksimalt 1 cifre efter skilletegnet.
        if (text.Contains(".") || text.Contains(","))
        {
            int separatorIndex = text.IndexOf('.') > 0 ? text.IndexOf('.') : text.IndexOf(',');
            // This keeps one digit after the separator, so "12.34" becomes "12.3".
            if (separatorIndex + 2 < text.Length)
                text = text.Substring(0, separatorIndex + 2);
        }

        // Begræns til maksimum 3 cifre før decimal og maksimum 1 decimal
        if (text.Contains(".") || text.Contains(","))
        {
            // An integer part over 3 digits is cut to 3 and the separator becomes ".", so "1234,5"
            // becomes "123.5".
            var parts = text.Split('.', ',');
            if (parts[0].Length > 3)
            {
                text = parts[0].Substring(0, 3) + "." + parts[1];
            }
        }
        else if (text.Length > 3)
        {
            text = text.Substring(0, 3);
        }

        // Begræns til maksimum 5 tegn i alt
        if (text.Length > 5)
        {
            // Three digits, a separator and one decimal make 5 characters, so "123.4" is the
            // longest value allowed.
            text = text.Substring(0, 5);
        }

        // Hvis den resulterende tekst er "0", "0." eller "0," vis tom entry.
        if (text == "0" || text == "0." || text == "0," || text == "0.0" || text == "0,0")
            text = "";

        if (entry.Text != text)
            entry.Text = text;
    }

    /// <summary>
    /// A leading zero is removed before the 5-digit cap, so "012345" becomes "12345" and not
    /// "01234".
    /// </summary>
    private void OnStepGoalTextChanged(object sender, TextChangedEventArgs e)
    {
        Entry entry = (Entry)sender;
        // Only digits are kept. A value of 0 is blanked, so the goal is 1 to 99999 or empty.
        string filteredText = new string(e.NewTextValue.Where(char.IsDigit).ToArray());

        // Fjern ledende nul.
        if (filteredText.Length > 1 && filteredText.StartsWith("0"))
            filteredText = filteredText.Substring(1);

        // Begræns til maksimum 5 cifre.
        if (filteredText.Length > 5)
            filteredText = filteredText.Substring(0, 5);

        // Vis tom entry hvis teksten kun er "0".
        if (filteredText == "0")
            filteredText = "";

        if (entry.Text != filteredText)
            entry.Text = filteredText;
    }
}
