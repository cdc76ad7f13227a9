namespace BeSafePlus.Tests;

public class StartTests : PhoneTest
{
    [Fact]
    public void TheAppStartsOnHjemWithTheUsageTypePopup()
    {
        var screen = Phone.Screen();

        Assert.StartsWith("page: //MainPage \"Hjem\"\npopup: UsageTypePopup", screen);
        Assert.Contains("button: Klinisk Brug\n  button: Personlig Brug", screen);
    }
}
