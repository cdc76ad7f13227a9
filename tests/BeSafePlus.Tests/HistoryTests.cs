/*
 * Checks the activity-history page. Personal use is chosen, the history switch is turned on and
 * the page is opened, and then past days' steps are written straight into the app's SQLite file.
 * The page is compared through its printed screen and through the bar chart the phone renders.
 * Weeks run Monday to Sunday, the next-week button is disabled on the current week, and a week
 * that crosses a month boundary shows a warning.
 */
using SkiaSharp;

namespace BeSafePlus.Tests;

public class HistoryTests : PhoneTest
{
    /// <summary>
    /// Steps back to the Monday of the week: Sunday (0) goes back (0+6)%7 = 6 days, Wednesday (3)
    /// goes back 2 days and Monday (1) goes back 0 days.
    /// </summary>
    private static DateTime Monday(DateTime day) => day.AddDays(-(((int)day.DayOfWeek + 6) % 7));

    /// <summary>
    /// Builds the week label the page prints, as the Monday and the following Sunday in dd/MM form.
    /// </summary>
    private static string Week(DateTime monday) => $"label: {monday:dd/MM} - {monday.AddDays(6):dd/MM}";

    private void OpenHistory()
    {
        ChoosePersonalUse();
        OpenSettings();
        Phone.Toggle("Aktivitetshistorik");
        Phone.Menu("Aktivitetshistorik");
    }

    [Fact]
    public void TheHistoryShowsEachWeeksStepsAndTotalsWithBarsColouredAgainstTheGoal()
    {
        var lastWeek = Monday(DateTime.Today).AddDays(-7);
        // Index 0, Monday, is never stored because the loop starts at 1. The stored days sum to
        // 500+1500+2500+3500+4500+5000 = 17500 against the goal of 5000 that StoreSteps writes.
        int[] steps = [0, 500, 1500, 2500, 3500, 4500, 5000];
        OpenHistory();
        for (var day = 1; day < 7; day++)
            StoreSteps(lastWeek.AddDays(day), steps[day]);
        // Only last week has stored rows, yet the page opens on the current week, whose next-week
        // button is disabled.
        Assert.Contains($"{Week(Monday(DateTime.Today))}\n  button: Næste uge (disabled)", Screen);

        Phone.Steps(1000);
        Phone.Steps(1400);
        // The counter readings 1000 and then 1400 are counted as their difference, 400.
        Assert.Contains("label: Nuværende Skridt:\n  label: 400", Screen);
        Assert.Contains("label: Samlet Skridt i denne Uge:\n  label: 400", Screen);
        Assert.Equal(400, Database.GetStepCountByDate(DateTime.Today).Result!.Steps);

        Phone.Tap("Forrige uge");
        Assert.Contains($"{Week(lastWeek)}\n  button: Næste uge\n", Screen);
        Assert.Contains("label: Samlet Skridt i denne Uge:\n  label: 17500", Screen);
        // The month shown is the one that holds most of the week's days.
        var month = Enumerable.Range(0, 7).Select(d => lastWeek.AddDays(d)).GroupBy(d => d.Month).MaxBy(g => g.Count())!.Key;
        // Counts the stored days of last week that fall in the shown month, plus today's 400 when
        // today is in that same month.
        var monthSteps = Enumerable.Range(1, 6).Where(d => lastWeek.AddDays(d).Month == month).Sum(d => steps[d]) + (DateTime.Today.Month == month ? 400 : 0);
        Assert.Contains($"label: Samlet Skridt i denne Måned:\n  label: {monthSteps}", Screen);

        // Below 20, 40, 60, 80 and 100 percent of the goal, then at it.
        string[] colours = ["#FF0000", "#FF8000", "#FFFF00", "#00FF00", "#008000", "#0000FF"];
        using var bars = SKBitmap.Decode(Phone.Draw(Data)[0]);
        for (var day = 1; day < 7; day++)
        {
            // This is the centre of the column for that day when the width is split into seven
            // equal columns. For example, day 1 (Tuesday) is at 3/14 of the width.
            var x = bars.Width * (2 * day + 1) / 14;
            // Against the goal of 5000, the steps 500 (10%), 1500 (30%), 2500 (50%), 3500 (70%)
            // and 4500 (90%) fall under successive 20% bands, and 5000 reaches the goal, so each
            // day needs its own colour.
            Assert.Contains(SKColor.Parse(colours[day - 1]), Enumerable.Range(0, bars.Height).Select(y => bars.GetPixel(x, y)));
        }

        // Steps counted while a past week is shown leave its days and total alone; six weeks
        // back, its month is past too and keeps its total.
        Phone.Steps(1600);
        Assert.Contains("label: Samlet Skridt i denne Uge:\n  label: 17500", Screen);
        // The reading of 1600 after 1400 adds 200 to today, which counts for the month only when
        // today lies in it.
        Assert.Contains($"label: Samlet Skridt i denne Måned:\n  label: {monthSteps + (DateTime.Today.Month == month ? 200 : 0)}", Screen);
        // Together with the earlier tap, this puts the page six weeks back.
        for (var i = 0; i < 5; i++)
            Phone.Tap("Forrige uge");
        // Everything from the week total to the end of the screen is kept as text, so that after
        // more steps the whole remainder must be unchanged.
        var totals = Screen[Screen.IndexOf("label: Samlet Skridt i denne Uge")..];
        Phone.Steps(1700);
        Assert.Equal(totals, Screen[Screen.IndexOf("label: Samlet Skridt i denne Uge")..]);
    }

    [Fact]
    public void AWeekOverTwoMonthsShowsTheWarning()
    {
        OpenHistory();
        var monday = Monday(DateTime.Today);
        do
        {
            Phone.Tap("Forrige uge");
            monday = monday.AddDays(-7);
        }
        while (monday.Month == monday.AddDays(6).Month);

        // The warning follows directly after the next-week button of that week.
        Assert.Contains($"{Week(monday)}\n  button: Næste uge\n  label: Advarsel: Denne uge dækker over to måneder, så vær obs på Samlet Skridt\n", Screen);
        Phone.Tap("Næste uge");
        Assert.DoesNotContain("Advarsel", Screen);
    }
}
