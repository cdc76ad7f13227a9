namespace BeSafePlus.Tests;

public class FirstStartTests : PhoneTest
{
    [Fact]
    public void PersonalUseShowsItsInfoThenTheProfileTabAndStartsTracking()
    {
        Phone.Tap("Personlig Brug");
        Assert.Contains("popup: PersonalUsagePopup\n  label: Personlig Brug aktiveret", Screen);
        // The trailing newline asserts that Indstillinger is the last tab, so Profil is not there
        // before OK is tapped.
        Assert.Contains("flyout: Hjem | Indstillinger\n", Screen);

        Phone.Tap("OK");

        Assert.StartsWith("page: //MainPage \"Hjem\"\n  label: BeSafePlus", Screen);
        Assert.Contains("flyout: Hjem | Indstillinger | Profil", Screen);
        Assert.Contains("services: ActivityTrackingService (foreground)", Phone.Status());
        Assert.Equal("Personlig brug", Preferences.Default.Get("SelectedUsageType", ""));
    }

    [Fact]
    public void ClinicalUseAsksForConsentUntilGivenThenStartsTracking()
    {
        Phone.Tap("Klinisk Brug");
        Phone.Tap("Nej");
        Assert.Contains("popup: ExitPopup\n  label: BeSafePlus vil blive lukket ned", Screen);

        Phone.Tap("Annuller");
        Assert.Contains("popup: ConsentPopup", Screen);
        // The service list is empty, so cancelling the exit does not start tracking before consent
        // is given.
        Assert.Contains("services: \n", Phone.Status());

        Phone.Tap("Ja");
        Assert.Contains("popup: PermissionGrantedPopup", Screen);
        Phone.Tap("OK");

        Assert.StartsWith("page: //MainPage \"Hjem\"\n  label: BeSafePlus", Screen);
        // Clinical use ends without the Profil tab that personal use adds.
        Assert.Contains("flyout: Hjem | Indstillinger\n", Screen);
        Assert.Contains("services: ActivityTrackingService (foreground)", Phone.Status());
        Assert.NotNull(Database.GetUser().Result);
    }
}
