/*
 * Shows a week of step counts as two charts: a bar chart coloured by progress toward the step
 * goal, and a line chart of raw counts. On appearing, the page loads the goal, weekly, monthly and
 * current step data through the view model, then draws both charts. It redraws both charts
 * whenever the view model reports a change to the weekly data, goal, weekly total or accumulated
 * steps.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microcharts;
using Microcharts.Maui;
using BeSafePlus.Models;
using SkiaSharp;
using BeSafePlus.ViewModels;
using System;

namespace BeSafePlus;

public partial class ActivityHistoryPage : ContentPage
{
    private readonly string[] DaysOfWeek = { "Mandag", "Tirsdag", "Onsdag", "Torsdag", "Fredag", "Lørdag", "Søndag" };

    private ActivityHistoryViewModel _viewModel;

    public ActivityHistoryPage(ActivityHistoryViewModel vm)
    {
        InitializeComponent();

        // The same view model instance serves as the binding source for the XAML and as the data
        // source for the chart code below.
        BindingContext = _viewModel = vm;

        _viewModel.PropertyChanged += ViewModelOnPropertyChanged;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // The four loads run concurrently, and the charts are drawn only after every one has
        // finished.
        await Task.WhenAll(
            _viewModel.LoadStepGoal(),
            _viewModel.LoadWeeklySteps(),
            _viewModel.LoadMonthlySteps(),
            _viewModel.GetStepCount()
        );

        // A zero count after loading is replaced by a second GetStepCount result.
        if(_viewModel.AccumulatedSteps == 0)
        {
            _viewModel.AccumulatedSteps = await _viewModel.GetStepCount();
        }

        UpdateCharts();
    }

    /// <summary>
    /// Any one of the four watched properties rebuilds both charts; other property changes are
    /// ignored.
    /// </summary>
    private async void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(_viewModel.WeeklyStepData) ||
            e.PropertyName == nameof(_viewModel.StepGoal) ||
            e.PropertyName == nameof(_viewModel.TotalStepsThisWeek)||
            e.PropertyName == nameof(_viewModel.AccumulatedSteps))
        {
            UpdateCharts();
        }
    }

    private void UpdateCharts()
    {
        LoadBarChart();
        LoadLineChart();
    }

    private async void LoadBarChart()
    {
        // With no weekly data the method returns early and leaves any earlier chart unchanged.
        if (_viewModel?.WeeklyStepData == null || !_viewModel.WeeklyStepData.Any())
            return;

        List<ChartEntry> entries = new List<ChartEntry>();

        int goal = await _viewModel.GetStepGoal();

        var today = DateTime.Today;

        foreach (var record in _viewModel.WeeklyStepData)
        {
            // Records whose Date string does not parse are left out of the chart.
            if (DateTime.TryParse(record.Date, out DateTime dateTime))
            {
                string dayName = GetDanishDayName(dateTime); 
                // For 7500 steps and a goal of 10000, this gives 0.75, shown as "7500 (75%)".
                float percentage = (float)record.Steps / goal;

                SKColor barColor = GetStepColor(record.Steps, goal);

                // Today's entry is marked by a leading asterisk on its day label.
                bool isToday = dateTime.Date == today;

                entries.Add(new ChartEntry(record.Steps)
                {
                    Label = isToday ? "*" + dayName : dayName,
                    ValueLabel = $"{record.Steps} ({percentage * 100:0}%)",
                    Color = barColor,
                    ValueLabelColor = SKColors.Black,
                    TextColor = SKColors.Black
                });
            }
        }

        // The bar chart's maximum value is set to the goal fetched above.
        BarChart.Chart = new BarChart 
        { 
            Entries = entries, 
            BackgroundColor = SKColors.White,
            LabelTextSize = 40, 
            ValueLabelTextSize = 40,
            LabelColor = SKColors.Black,
            LabelOrientation = Orientation.Vertical,
            MaxValue = goal,
        };
    }

    private void LoadLineChart()
    {
        if (_viewModel?.WeeklyStepData == null || !_viewModel.WeeklyStepData.Any()) 
            return;

        List<ChartEntry> entries = new List<ChartEntry>();

        var today = DateTime.Today;

        foreach (var record in _viewModel.WeeklyStepData)
        {
            if (DateTime.TryParse(record.Date, out DateTime dateTime))
            {
                string dayName = GetDanishDayName(dateTime);

                bool isToday = dateTime.Date == today;

                entries.Add(new ChartEntry(record.Steps)
                {
                    Label = isToday ? "*" + dayName : dayName,
                    ValueLabel = $"{record.Steps}",
                    Color = SKColors.Blue,
                    TextColor = SKColors.Black,
                    ValueLabelColor = SKColors.Black
                });
            }
        }

        // This chart's maximum comes from the StepGoal property rather than an awaited GetStepGoal
        // call.
        LineChart.Chart = new LineChart 
        { 
            Entries = entries,
            LineMode = LineMode.Straight,
            BackgroundColor = SKColors.White,
            LabelTextSize = 20,
            ValueLabelTextSize = 20,
            LabelColor = SKColors.Black,
            MaxValue = _viewModel.StepGoal
        };
    }

    private string GetDanishDayName(DateTime date)
    {
        // DayOfWeek numbers Sunday as 0, while the array begins with Monday.
        int dayOfWeek = (int)date.DayOfWeek;

        // Sunday maps to the last slot and every other day moves down by one; for example,
        // Wednesday (3) gives index 2, "Onsdag".
        return dayOfWeek == 0 ? DaysOfWeek[6] : DaysOfWeek[dayOfWeek - 1];
    }

    private SKColor GetStepColor(int steps, int stepGoal)
    {
        // Zero steps get a white bar, the same colour as the chart background.
        if (steps == 0)
        {
            return SKColors.White;
        }

        // Bands are 20% wide: 1900 of 10000 (0.19) is red, 7500 (0.75) is green, and 10000 or more
        // (1.0 and up) falls through to blue.
        float progressPercentage = (float)steps / stepGoal;

        if (progressPercentage < 0.2f) return SKColor.Parse("#FF0000"); // Rød
        if (progressPercentage < 0.4f) return SKColor.Parse("#FF8000"); // Orange
        if (progressPercentage < 0.6f) return SKColor.Parse("#FFFF00"); // Gul
        if (progressPercentage < 0.8f) return SKColor.Parse("#00FF00"); // Grøn
        if (progressPercentage < 1.0f) return SKColor.Parse("#008000"); // Mørk Grøn
        return SKColor.Parse("#0000FF"); // Blå
    }
}
