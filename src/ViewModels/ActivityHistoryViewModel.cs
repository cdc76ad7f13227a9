/*
 * Shows step history for one Monday-to-Sunday week and for the calendar month that holds most of
 * that week's days, and keeps today's figures live. LoadWeeklySteps drives navigation: it reads
 * seven days from the local database, works out the month offset from those days and then calls
 * LoadMonthlySteps, so the week and the month move together. PreviousWeek and NextWeek shift the
 * week offset and reload. Sensor step events arrive through UpdateSteps, which updates today's
 * entry in both lists, re-totals them and writes the count back to the database.
 */
using BeSafePlus.Models;
using BeSafePlus.Database;
using BeSafePlus.Sensors;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;

namespace BeSafePlus.ViewModels
{
    public class ActivityHistoryViewModel : ObservableObject
    {
        private readonly ILocalDatabase _database;
        private readonly SensorEventHandler _sensorEventHandler;

        /// <summary>
        /// The Load methods replace these lists whole, with one entry per day of the displayed week
        /// or month; UpdateSteps only edits or appends today's entry.
        /// </summary>
        private List<StepCount> _weeklyStepData;
        private List<StepCount> _monthlyStepData;

        /// <summary>
        /// Offsets count whole weeks or months from now: 0 is the current one and -1 the one
        /// before. The week offset never rises above 0, and LoadWeeklySteps recomputes the month
        /// offset from the displayed week.
        /// </summary>
        private int _currentWeekOffset = 0;
        private int _currentMonthOffset = 0;

        private int _steps = 0;
        private int _totalStepsThisWeek;
        private int _totalStepsThisMonth;
        /// <summary>
        /// Used until LoadStepGoal reads a stored goal.
        /// </summary>
        private int _stepGoal = 5000;

        public ActivityHistoryViewModel(ILocalDatabase database, SensorEventHandler sensorEventHandler)
        {
            _database = database;
            _weeklyStepData = new List<StepCount>();
            _monthlyStepData = new List<StepCount>();
            _sensorEventHandler = sensorEventHandler;
            _sensorEventHandler.UserStepEvent += UpdateSteps;

            PreviousWeekCommand = new RelayCommand(async () => await PreviousWeek());
            // NextWeekCommand is enabled only while a past week is shown; LoadWeeklySteps asks it
            // to re-check after every move.
            NextWeekCommand = new RelayCommand(async () => await NextWeek(), CanNavigateToNextWeek);
        }

        public int AccumulatedSteps
        {
            get => _steps;
            set
            {
                // SetProperty returns false for an unchanged value, so Progress is re-announced
                // only on a real change.
                if (SetProperty(ref _steps, value))
                {
                    OnPropertyChanged(nameof(Progress));
                }
            }
        }

        /// <summary>
        /// Fraction of the goal reached: 2500 of 5000 gives 0.5, and 7500 gives 1.5. A goal of 0 or
        /// less yields 0 instead of dividing by it.
        /// </summary>
        public float Progress => StepGoal > 0 ? (float)AccumulatedSteps / StepGoal : 0;

        public int StepGoal
        {
            get => _stepGoal;
            set
            {
                if (SetProperty(ref _stepGoal, value))
                {
                    OnPropertyChanged(nameof(Progress));
                }
            }
        }

        /// <summary>
        /// Whatever thread raises the event, the work runs on the main thread, where bound
        /// properties may be changed. The incoming count replaces today's entry rather than adding
        /// to it.
        /// </summary>
        private async void UpdateSteps(int steps)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                AccumulatedSteps = steps;

                var today = DateTime.Now.Date;
                // Today's entry is found by parsing each stored yyyy-MM-dd date. A new entry is
                // appended only while the current week is on screen, so browsing an older week
                // leaves its list alone.
                var weekStepData = WeeklyStepData.FirstOrDefault(data => DateTime.Parse(data.Date).Date == today);
                if (weekStepData == null && _currentWeekOffset == 0)
                {
                    WeeklyStepData.Add(new StepCount { Date = today.ToString("yyyy-MM-dd"), Steps = steps });
                }
                else if (weekStepData != null && weekStepData.Steps != steps)
                {
                    weekStepData.Steps = steps;
                }
                else
                {
                    OnPropertyChanged(nameof(WeeklyStepData));
                }
                // The week total is re-summed from the list; a week in the past gains no entry for
                // today, so it keeps its own total.
                TotalStepsThisWeek = WeeklyStepData.Sum(data => data.Steps);

                // The month list follows the same rule: today's entry is added only for the
                // current month, but an existing entry is always updated.
                var monthStepData = MonthlyStepData.FirstOrDefault(data => DateTime.Parse(data.Date).Date == today);
                if (monthStepData == null && _currentMonthOffset == 0)
                {
                    monthStepData = new StepCount { Date = today.ToString("yyyy-MM-dd"), Steps = steps };
                    MonthlyStepData.Add(monthStepData);
                }
                else if (monthStepData != null)
                {
                    monthStepData.Steps = steps;
                }

                // Only entries inside the displayed calendar month count, e.g. for 15 March, 1
                // March to 31 March, so a month in the past keeps its own total.
                var displayedMonthDate = today.AddMonths(_currentMonthOffset);
                var firstDayOfMonth = new DateTime(displayedMonthDate.Year, displayedMonthDate.Month, 1);
                var lastDayOfMonth = firstDayOfMonth.AddMonths(1).AddDays(-1);
                TotalStepsThisMonth = MonthlyStepData
                    .Where(data => DateTime.Parse(data.Date) >= firstDayOfMonth && DateTime.Parse(data.Date) <= lastDayOfMonth)
                    .Sum(data => data.Steps);

                OnPropertyChanged(nameof(WeeklyStepData));
                OnPropertyChanged(nameof(TotalStepsThisWeek));
                OnPropertyChanged(nameof(AccumulatedSteps));
                OnPropertyChanged(nameof(TotalStepsThisMonth));

                // Today's count is written to the database last, after the on-screen values are
                // set.
                await _database.CreateOrUpdateStepCount(steps);
            });
        }

        /// <summary>
        /// Uses the goal from today's record, or 5000 when there is no record or its goal is null.
        /// </summary>
        public async Task LoadStepGoal()
        {
            var stepCount = await _database.GetStepCountByDate(DateTime.Now);
            StepGoal = stepCount?.StepGoal ?? 5000;
        }

        public List<StepCount> WeeklyStepData
        {
            get => _weeklyStepData;
            private set => SetProperty(ref _weeklyStepData, value);
        }

        public int TotalStepsThisWeek
        {
            get => _totalStepsThisWeek;
            set => SetProperty(ref _totalStepsThisWeek, value);
        }

        public List<StepCount> MonthlyStepData
        {
            get => _monthlyStepData;
            private set => SetProperty(ref _monthlyStepData, value);
        }

        public int TotalStepsThisMonth
        {
            get => _totalStepsThisMonth;
            set
            {
                if (SetProperty(ref _totalStepsThisMonth, value))
                {
                    OnPropertyChanged(nameof(TotalStepsThisMonth));
                }
            }
        }

        /// <summary>
        /// Both labels are computed on every read, so the view updates them only when
        /// PropertyChanged is raised for them, as LoadWeeklySteps does.
        /// </summary>
        public string WeekLabel => GetWeekLabel();
        public string MonthLabel => GetMonthLabel();

        private string _weekWarningText;
        public string WeekWarningText
        {
            get => _weekWarningText;
            private set => SetProperty(ref _weekWarningText, value);
        }
        public IRelayCommand PreviousWeekCommand { get; }
        public IRelayCommand NextWeekCommand { get; }

        /// <summary>
        /// Weeks start on Monday. Sunday's DayOfWeek of 0 is mapped to 7, so a Wednesday (3) steps
        /// back 2 days and a Sunday steps back 6. Shifting that Monday by offset weeks lands before
        /// it only for a negative offset, so this returns true only when a past week is shown.
        /// </summary>
        public bool CanNavigateToNextWeek()
        {
            var today = DateTime.Now.Date;
            int currentDayOfWeek = (int)today.DayOfWeek == 0 ? 7 : (int)today.DayOfWeek;
            var startOfCurrentWeek = today.AddDays(-currentDayOfWeek + 1);
            return startOfCurrentWeek.AddDays(_currentWeekOffset * 7) < startOfCurrentWeek;
        }

        public async Task LoadWeeklySteps()
        {
            var today = DateTime.Now.Date;
            // An offset of -2 first moves today back 14 days, then finds the Monday of that week.
            var displayedWeekDate = today.AddDays(_currentWeekOffset * 7);
            int currentDayOfWeek = (int)displayedWeekDate.DayOfWeek == 0 ? 7 : (int)displayedWeekDate.DayOfWeek;
            var startOfWeek = displayedWeekDate.AddDays(-currentDayOfWeek + 1);

            var newWeeklyData = new List<StepCount>();

            // Counts how many of the seven days fall in each month, keyed as year*100+month. This
            // keeps December and the following January apart, and the key splits back into year
            // and month with / and %.
            Dictionary<int, int> monthCount = new();

            int totalSteps = 0;
            for (int i = 0; i < 7; i++)
            {
                var date = startOfWeek.AddDays(i);
                int key = date.Month + date.Year * 100;
                if (!monthCount.ContainsKey(key))
                {
                    monthCount[key] = 0;
                }
                monthCount[key]++;

                // One database read per day. A day with no record gets a zero entry, so the list
                // always holds seven items in date order.
                var stepData = await _database.GetStepCountByDate(date);
                if (stepData != null)
                {
                    newWeeklyData.Add(stepData);
                    totalSteps += stepData.Steps;
                }
                else
                {
                    newWeeklyData.Add(new StepCount { Steps = 0, Date = date.ToString("yyyy-MM-dd") });
                }
            }

            WeeklyStepData = newWeeklyData;
            TotalStepsThisWeek = totalSteps;

            // Seven days span at most two months and split 7-0, 6-1, 5-2 or 4-3, so one month
            // always has more days. That month becomes the one shown under the week.
            var dominantMonthKey = monthCount.OrderByDescending(kv => kv.Value).First().Key;
            var year = dominantMonthKey / 100;
            var month = dominantMonthKey % 100;
            var monthForLabel = new DateTime(year, month, 1);

            var actualCurrentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            // Distance in months from the current month. A week mostly in November, viewed in the
            // next February, gives (-1)*12 + (11-2) = -3.
            _currentMonthOffset = (monthForLabel.Year - actualCurrentMonth.Year) * 12 +
                                  (monthForLabel.Month - actualCurrentMonth.Month);

            // Must come after the offset is set, because LoadMonthlySteps reads
            // _currentMonthOffset.
            await LoadMonthlySteps();

            // Labels and the command state are refreshed only after both lists are loaded.
            OnPropertyChanged(nameof(WeekLabel));
            OnPropertyChanged(nameof(MonthLabel));
            NextWeekCommand.NotifyCanExecuteChanged();
        }

        public async Task LoadMonthlySteps()
        {
            // Walks every day from the 1st to the last day of the displayed month, which is 28 to
            // 31 reads. Days with no record are filled with zero, so the list and the total always
            // cover the whole month.
            var displayedMonthDate = DateTime.Now.AddMonths(_currentMonthOffset);
            var firstDayOfMonth = new DateTime(displayedMonthDate.Year, displayedMonthDate.Month, 1);
            var lastDayOfMonth = firstDayOfMonth.AddMonths(1).AddDays(-1);

            int totalSteps = 0;
            var newMonthlyData = new List<StepCount>();

            for (var date = firstDayOfMonth; date <= lastDayOfMonth; date = date.AddDays(1))
            {
                var stepData = await _database.GetStepCountByDate(date);
                if (stepData != null)
                {
                    newMonthlyData.Add(stepData);
                    totalSteps += stepData.Steps;
                }
                else
                {
                    newMonthlyData.Add(new StepCount { Date = date.ToString("yyyy-MM-dd"), Steps = 0 });
                }
            }

            MonthlyStepData = newMonthlyData;
            TotalStepsThisMonth = totalSteps;
        }

        /// <summary>
        /// Returns the Monday-to-Sunday range as dd/MM - dd/MM. Reading the label also sets the
        /// warning text and its visibility when that Monday and Sunday fall in different months,
        /// since the week total then spans two month totals.
        /// </summary>
        private string GetWeekLabel()
        {
            var today = DateTime.Now.Date;
            var displayedWeekDate = today.AddDays(_currentWeekOffset * 7);
            int currentDayOfWeek = (int)displayedWeekDate.DayOfWeek == 0 ? 7 : (int)displayedWeekDate.DayOfWeek;
            var startOfWeek = displayedWeekDate.AddDays(-currentDayOfWeek + 1);
            var endOfWeek = startOfWeek.AddDays(6);

            if (startOfWeek.Month != endOfWeek.Month)
            {
                WeekWarningText = "Advarsel: Denne uge dækker over to måneder, så vær obs på Samlet Skridt";
                IsWeekWarningVisible = true;
            }
            else
            {
                WeekWarningText = string.Empty;
                IsWeekWarningVisible = false;
            }

            return $"{startOfWeek:dd/MM} - {endOfWeek:dd/MM}";
        }

        /// <summary>
        /// The month name comes from the current culture's MMMM format.
        /// </summary>
        private string GetMonthLabel()
        {
            var displayedMonthDate = DateTime.Now.AddMonths(_currentMonthOffset);
            return $"{displayedMonthDate:MMMM yyyy}";
        }

        private bool _isWeekWarningVisible;
        public bool IsWeekWarningVisible
        {
            get => _isWeekWarningVisible;
            set => SetProperty(ref _isWeekWarningVisible, value);
        }

        /// <summary>
        /// Has no lower bound, so the offset can go back any number of weeks.
        /// </summary>
        public async Task PreviousWeek()
        {
            _currentWeekOffset--;
            await LoadWeeklySteps();
        }

        public async Task NextWeek()
        {
            // The guard holds the offset at 0 at most, the same rule CanNavigateToNextWeek
            // applies.
            if (_currentWeekOffset < 0)
            {
                _currentWeekOffset++;
                await LoadWeeklySteps();
            }
        }

        /// <summary>
        /// These read today's record straight from the database and return 5000 or 0 when it is
        /// absent; they do not change the view-model state.
        /// </summary>
        public async Task<int> GetStepGoal()
        {
            var stepCount = await _database.GetStepCountByDate(DateTime.Now);
            return stepCount?.StepGoal ?? 5000;
        }

        public async Task<int> GetStepCount()
        {
            var stepCount = await _database.GetStepCountByDate(DateTime.Now);
            return stepCount?.Steps ?? 0;
        }
    }
}
