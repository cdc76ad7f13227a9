/*
 * Checks the settings area through the printed screen: entry behind the four-digit code, the
 * display switches and their effect on Hjem after a restart, the filtering of each entry field,
 * and saving a profile and a daily goal with their popups. It also covers the clinical ID and its
 * QR code, and withdrawal of either use, which deletes the user and preference and stops tracking.
 */
namespace BeSafePlus.Tests;

public class SettingsTests : PhoneTest
{
    [Fact]
    public void TheSettingsOpenBehindTheCodeOnly()
    {
        ChoosePersonalUse();
        Phone.Menu("Indstillinger");
        // Before the code is given, the route is //Settings, which shows only the code entry, and
        // the entry starts out empty.
        Assert.StartsWith("page: //Settings \"Indstillinger\"\n  label: Tilgå Indstillinger\n  entry: Indtast sikkerhedskode = \"\"", Screen);

        // A wrong code gives an error popup, and the entry is emptied after OK.
        Phone.Type("Indtast sikkerhedskode", "0201");
        Assert.Contains("popup: ErrorCodePopup\n  label: Forkert adgangskode", Screen);
        Phone.Tap("OK");
        Assert.Contains("entry: Indtast sikkerhedskode = \"\"", Screen);

        // A fifth digit is cut off, and the first four are checked.
        Phone.Type("Indtast sikkerhedskode", "02021");
        // Passing the code moves to the //SettingsPage route, whose first element is the step-icon
        // switch.
        Assert.StartsWith("page: //SettingsPage \"Indstillinger\"\n  label: Skridt Ikon", Screen);
    }

    [Fact]
    public void EachDisplaySwitchShowsItsElementOnHjemAndIsKept()
    {
        ChoosePersonalUse();
        OpenSettings();
        // The progress circle stays disabled until the daily goal is switched on. For that reason
        // the goal is toggled before the circle and the percentage in the list below.
        Assert.Contains("switch: Fremskridtscirkel [off] (disabled)", Screen);
        foreach (var setting in new[] { "Skridt Ikon", "Aktivitetshistorik", "Distance", "Daglig Målsætning", "Fremskridtscirkel", "Procent af Daglig Målsætning", "Forbrændte Kalorier" })
            Phone.Toggle(setting);
        // Restarting on the same storage shows that the switch states are kept.
        Restart();

        const string all = "drawn: RadialProgressDrawable 360x360\n  label: Nuværende Skridt:\n  label: 0\n  image: walkingicon.png\n" +
            "  label: Procent af Daglig Målsætning:\n  label: {0}\n  label: Distance:\n  label: {1} km\n  image: distanceicon.png\n" +
            "  label: Daglig Målsætning:\n  label: 5000 skridt\n  image: dailygoalicon.png\n  label: Forbrændte Kalorier:\n  label: {2} kcal\n";
        // The formatting follows the current culture, so the expected percent, distance and
        // calorie texts are built with the same format strings.
        Assert.Contains(string.Format(all, 0f.ToString("P2"), 0.0.ToString("F2"), 0.0.ToString("F0")), Screen);
        Assert.Contains("flyout: Hjem | Indstillinger | Aktivitetshistorik | Profil", Screen);

        // Hiding the daily goal hides the circle and the percentage too.
        OpenSettings();
        Phone.Toggle("Daglig Målsætning");
        Phone.Toggle("Aktivitetshistorik");
        // Once the goal is off, the circle and percentage switches return to off and disabled.
        Assert.Contains("switch: Fremskridtscirkel [off] (disabled)\n  label: Procent af Daglig Målsætning\n  switch: Procent af Daglig Målsætning [off] (disabled)", Screen);
        Phone.Menu("Hjem");
        Assert.Contains("label: BeSafePlus\n  label: Nuværende Skridt:\n  label: 0\n  image: walkingicon.png\n  label: Distance:", Screen);
        Assert.DoesNotContain("Målsætning", Screen);
        // The trailing newline asserts that Profil is the last tab, now that the history tab has
        // been turned off.
        Assert.Contains("flyout: Hjem | Indstillinger | Profil\n", Screen);
    }

    /// <summary>
    /// Names lose digits and doubled spaces and are cut to 25 characters. Age keeps up to 3 digits
    /// without a leading zero. A weight typed as ",5" gains a leading 0, a second separator is
    /// dropped and only one decimal is kept. Step goals keep up to 5 digits, and a zero empties
    /// height, weight and goal.
    /// </summary>
    [Theory]
    [InlineData("Indtast Navn", "Anna  Marie9 Hansen", "Anna Marie Hansen")]
    [InlineData("Indtast Navn", "Abcdefghijklmnopqrstuvwxyzæ", "Abcdefghijklmnopqrstuvwxy")]
    [InlineData("Indtast Alder", "0a42", "42")]
    [InlineData("Indtast Alder", "1234", "123")]
    [InlineData("Indtast Højde (cm)", "0", "")]
    [InlineData("Indtast Vægt (kg)", ",5", "0,5")]
    [InlineData("Indtast Vægt (kg)", "72.5.", "72.5")]
    [InlineData("Indtast Vægt (kg)", "72,55", "72,5")]
    [InlineData("Indtast Vægt (kg)", "1234,5", "123.5")]
    [InlineData("Indtast Vægt (kg)", "12345", "123")]
    [InlineData("Indtast Vægt (kg)", "0,0", "")]
    [InlineData("Indtast antal skridt", "012345", "12345")]
    [InlineData("Indtast antal skridt", "123456", "12345")]
    [InlineData("Indtast antal skridt", "0", "")]
    public void EachEntryFiltersWhatIsTyped(string placeholder, string typed, string kept)
    {
        ChoosePersonalUse();
        OpenSettings();
        // The goal switch must be on for the goal edit button to appear.
        Phone.Toggle("Daglig Målsætning");
        Phone.Tap("Rediger Profil");
        Phone.Tap("Rediger Målsætning");

        Phone.Type(placeholder, typed);

        Assert.Contains($"entry: {placeholder} = \"{kept}\"", Screen);
    }

    [Fact]
    public void AProfileNeedsEveryFieldThenIsStoredAndShownOnProfil()
    {
        ChoosePersonalUse();
        OpenSettings();
        Phone.Tap("Rediger Profil");
        Phone.Type("Indtast Navn", "Anna Hansen");
        // Saving with only the name filled in is refused.
        Phone.Tap("Gem");
        Assert.Contains("popup: ErrorProfilePopup\n  label: Fejl ❌\n  label: Alle felter skal være udfyldt", Screen);
        Phone.Tap("OK");

        Phone.Tap("Kvinde");
        Phone.Type("Indtast Alder", "34");
        Phone.Type("Indtast Højde (cm)", "170");
        Phone.Type("Indtast Vægt (kg)", "72,5");
        Phone.Tap("Gem");
        Assert.Contains("popup: SuccessProfilePopup\n  label: Succes ✅\n  label: Profiloplysninger er nu blevet opdateret", Screen);
        Phone.Tap("OK");
        // After a successful save, the profile editor is closed.
        Assert.DoesNotContain("Opdater Profiloplysninger", Screen);

        Assert.Equal(72.5, Preferences.Default.Get("Weight", 0.0));
        // A step length of 0.66 is stored along with the weight once the profile is saved.
        Assert.Equal(0.66, Preferences.Default.Get("StepLength", 0.0));
        Phone.Menu("Profil");
        Assert.Contains("label: Navn:\n  label: Anna Hansen\n  label: Køn:\n  label: Kvinde\n  label: Alder:\n  label: 34\n  label: Højde (cm):\n  label: 170\n  label: Vægt (kg):\n  label: 72,5", Screen);
    }

    [Fact]
    public void ADailyGoalIsCheckedThenStoredAndShownOnHjem()
    {
        ChoosePersonalUse();
        OpenSettings();
        Phone.Toggle("Daglig Målsætning");
        Phone.Tap("Rediger Målsætning");
        Phone.Tap("Gem");
        // An empty goal is refused with the 1-to-5-digit message.
        Assert.Contains("popup: ErrorDailyGoalPopup\n  label: Fejl ❌\n  label: Indtast venligst et gyldigt numerisk mål mellem 1 og 5 cifre", Screen);
        Phone.Tap("OK");

        Phone.Type("Indtast antal skridt", "8000");
        Phone.Tap("Gem");
        Assert.Contains("popup: SuccessDailyGoalPopup\n  label: Succes ✅\n  label: Daglig Målsætning er nu blevet opdateret", Screen);
        Phone.Tap("OK");
        Phone.Tap("Rediger Målsætning");
        Phone.Type("Indtast antal skridt", "8000");
        Phone.Tap("Gem");
        // Saving the same goal again gives an info popup instead of a success popup.
        Assert.Contains("popup: InfoDailyGoalPopup\n  label: Bemærkning ℹ\uFE0F\n  label: Daglig Målsætning er allerede sat til 8000", Screen);
        Phone.Tap("OK");

        // The goal is written to today's step row in the database.
        Assert.Equal(8000, Database.GetStepCountByDate(DateTime.Today).Result!.StepGoal);
        Phone.Menu("Hjem");
        Assert.Contains("label: Daglig Målsætning:\n  label: 8000 skridt", Screen);
    }

    [Fact]
    public void TheClinicalIdAndItsQrCodeShowAndCanBeReplaced()
    {
        ChooseClinicalUse();
        OpenSettings();
        var id = Database.GetUser().Result!.Id.ToString();
        // The ID is printed with a space between its characters, below a 150x150 QR code.
        Assert.Contains($"drawn: BarcodeGeneratorView 150x150\n  label: {string.Join(" ", id.ToCharArray())}\n  label: Rediger [tappable]\n  button: Hent REDCap token", Screen);
        // The rendered code is decoded back to the same ID.
        Assert.Equal(id, ReadQrCode(Phone.Draw(Data).Single()));
        // Clinical use shows no Distance setting.
        Assert.DoesNotContain("Distance", Screen);

        Phone.Tap("Rediger");
        Assert.Contains("popup: EditIdPopup\n  label: Indtast nyt ID", Screen);
        Phone.Type("F.eks. 123456789", "P42");
        Phone.Tap("Gem ID");

        // Both the spaced label and the QR code follow the new ID.
        Assert.Contains("label: P 4 2\n", Screen);
        Assert.Equal("P42", ReadQrCode(Phone.Draw(Data).Single()));
    }

    [Theory]
    [InlineData("Klinisk Brug", "Tilbagekald samtykke", "ConfirmWithdrawnPopup\n  label: Samtykke tilbagekaldt", "Hent REDCap token")]
    [InlineData("Personlig Brug", "Fortryd Personlig Brug", "ConfirmWithdrawnPersonalUsePopup\n  label: Fortrydelse af Personlig Brug bekræftet", "Rediger Profil")]
    public void WithdrawingDeletesTheDataHidesTheElementsOfTheUseAndStopsTracking(string use, string withdraw, string confirmation, string element)
    {
        // Each row chooses its use and then checks that its own element and withdraw button
        // disappear.
        if (use == "Klinisk Brug")
            ChooseClinicalUse();
        else
            ChoosePersonalUse();
        OpenSettings();
        Assert.Contains(element, Screen);

        Phone.Tap(withdraw);
        Phone.Tap("Ja");
        Assert.Contains($"popup: {confirmation}", Screen);
        Phone.Tap("OK");

        Assert.DoesNotContain(element, Screen);
        Assert.DoesNotContain(withdraw, Screen);
        Assert.Null(Database.GetUser().Result);
        Assert.False(Preferences.Default.ContainsKey("SelectedUsageType"));
        // The services and sensor listeners stop without the test awaiting them, so the status is
        // polled until both lists are empty.
        WaitUntil(() => Phone.Status().StartsWith("services: \nsensor listeners: \n"));
        // No health check is left to start tracking again.
        Assert.DoesNotContain("HealthCheckReceiver", Phone.Status());
    }
}
