/*
 * Drives the app through the PhoneTest base and checks its text rendering of the screen: a fresh
 * start shows Hjem under the usage-type popup, and the Lys / Mørk switch sets the theme and
 * navigation-bar colour, with the choice kept across a restart.
 */
namespace BeSafePlus.Tests;

public class StartTests : PhoneTest
{
    [Fact]
    public void TheAppStartsOnHjemWithTheUsageTypePopup()
    {
        Assert.StartsWith("page: //MainPage \"Hjem\"\npopup: UsageTypePopup", Screen);
        Assert.Contains("button: Klinisk Brug\n  button: Personlig Brug", Screen);
    }

    [Fact]
    public void TheThemeSwitchSetsTheThemeAndTheNavigationBarAndIsKept()
    {
        ChoosePersonalUse();
        Assert.EndsWith("switch: Lys / Mørk [on]\n  label: Mørk\ntheme: Dark, navigation bar: default", Screen);

        Phone.Toggle("Mørk");
        Assert.EndsWith("theme: Light, navigation bar: #FFF3F6F4", Screen);

        Restart();
        // After the restart the switch reads off, the theme stays Light and the bar colour is back
        // to default.
        Assert.EndsWith("switch: Lys / Mørk [off]\n  label: Mørk\ntheme: Light, navigation bar: default", Screen);

        Phone.Toggle("Mørk");
        Assert.EndsWith("theme: Dark, navigation bar: #FF000000", Screen);
    }
}
