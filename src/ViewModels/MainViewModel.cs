/*
 * Drives the main step screen: the day's steps, distance, calories and goal progress, and which of
 * those panels are shown. Each panel's visibility starts from a stored preference and then follows
 * messages from the weak-reference messenger. Step counts arrive from the sensor handler once
 * StartStepUI subscribes. The goal loads from the database in the background when the object is
 * built.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using BeSafePlus.Models;
using BeSafePlus.Database;
using Microsoft.Maui.Storage;
using System;
using System.Threading.Tasks;
using BeSafePlus.Sensors;

namespace BeSafePlus.ViewModels
{
    public class MainViewModel : ObservableObject
    {
        private bool _isWalkingIconVisible;
        private bool _isCircleVisible;
        private bool _isProgressVisible;
        private bool _isDistanceVisible;
        private bool _isDailyGoalVisible;
        private bool _isCaloriesVisible;
        private int _steps;
        private double _km;

        private readonly ILocalDatabase _database;
        private readonly SensorEventHandler _sensorEventHandler;

        private bool _isCurrentStepsVisible = true;
        private int _stepGoal = 5000;

        public MainViewModel(ILocalDatabase database, SensorEventHandler sensorEventHandler)
        {
            AccumulatedSteps = 0;
            KiloMeters = 0;

            _database = database;
            _sensorEventHandler = sensorEventHandler;

            // Progress is shown at start only when the daily goal is enabled too. The daily-goal
            // message handler below keeps this rule by hiding progress when the goal is hidden.
            bool dailyGoalVisible = Preferences.Get("IsDailyGoalEnabled", false);
            IsProgressVisible = Preferences.Get("IsProgressEnabled", false) && dailyGoalVisible;

            // Each handler is registered before the stored value is read. The messenger holds this
            // object weakly, so registering does not keep it alive.
            WeakReferenceMessenger.Default.Register<WalkingIconVisibilityChangedMessage>(this, (r, msg) =>
            {
                IsWalkingIconVisible = msg.IsEnabled;
            });
            IsWalkingIconVisible = Preferences.Get("IsWalkingIconEnabled", false);

            WeakReferenceMessenger.Default.Register<CircleVisibilityChangedMessage>(this, (r, msg) =>
            {
                IsCircleVisible = msg.IsEnabled;
            });
            IsCircleVisible = Preferences.Get("IsCircleEnabled", false);

            WeakReferenceMessenger.Default.Register<ProgressChangedMessage>(this, (r, msg) =>
            {
                IsProgressVisible = msg.Value;
            });

            WeakReferenceMessenger.Default.Register<DistanceChangedMessage>(this, (r, msg) =>
            {
                IsDistanceVisible = msg.IsEnabled;
            });
            IsDistanceVisible = Preferences.Get("IsDistanceEnabled", false);

            WeakReferenceMessenger.Default.Register<DailyGoalVisibilityChangedMessage>(this, (r, msg) =>
            {
                IsDailyGoalVisible = msg.IsEnabled;
                if (!IsDailyGoalVisible)
                {
                    IsProgressVisible = false;
                }
            });
            IsDailyGoalVisible = Preferences.Get("IsDailyGoalEnabled", false);

            WeakReferenceMessenger.Default.Register<CaloriesVisibilityChangedMessage>(this, (r, msg) =>
            {
                IsCaloriesVisible = msg.IsEnabled;
            });
            IsCaloriesVisible = Preferences.Get("IsCaloriesEnabled", false);

            // Started without awaiting, so StepGoal stays 5000 until the stored goal arrives.
            InitializeGoalAsync();
        }


        /// <summary>
        /// Subscribing before InitializeDailyStepsAsync means step events raised during
        /// initialization already reach the handler. Distance uses the stored step length in
        /// metres, 0.7 by default, so 5000 steps give 3.5 km.
        /// </summary>
        public async void StartStepUI()
        {
            _sensorEventHandler.UserStepEvent += OnUpdateUserStepEvent;

            await _sensorEventHandler.InitializeDailyStepsAsync();

            double stepLength = Preferences.Get("StepLength", 0.7);
            KiloMeters = (AccumulatedSteps * stepLength) / 1000;
            OnPropertyChanged(nameof(KiloMeters));
            OnPropertyChanged(nameof(CaloriesBurned));
            OnPropertyChanged(nameof(Progress));
        }


        public bool IsWalkingIconVisible
        {
            get => _isWalkingIconVisible;
            set => SetProperty(ref _isWalkingIconVisible, value);
        }

        public bool IsCircleVisible
        {
            get => _isCircleVisible;
            set => SetProperty(ref _isCircleVisible, value);
        }

        public bool IsProgressVisible
        {
            get => _isProgressVisible;
            set => SetProperty(ref _isProgressVisible, value);
        }

        public bool IsDistanceVisible
        {
            get => _isDistanceVisible;
            set => SetProperty(ref _isDistanceVisible, value);
        }

        public bool IsDailyGoalVisible
        {
            get => _isDailyGoalVisible;
            set => SetProperty(ref _isDailyGoalVisible, value);
        }

        public bool IsCaloriesVisible
        {
            get => _isCaloriesVisible;
            set => SetProperty(ref _isCaloriesVisible, value);
        }

        public bool IsCurrentStepsVisible
        {
            get => _isCurrentStepsVisible;
            set => SetProperty(ref _isCurrentStepsVisible, value);
        }

        public int AccumulatedSteps
        {
            get => _steps;
            set
            {
                if (SetProperty(ref _steps, value))
                {
                    OnPropertyChanged(nameof(Progress));
                }
            }
        }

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

        public double KiloMeters
        {
            get => _km;
            set
            {
                if (SetProperty(ref _km, value))
                {
                    OnPropertyChanged(nameof(KiloMeters));
                }
            }
        }

        /// <summary>
        /// Computed on each read from the current preferences: 5000 steps, a 0.7 step length and a
        /// weight of 70 give 5000 * 0.7 * (70 * 0.57 / 1000) = 139.65. Nothing stores the result,
        /// so PropertyChanged is raised for it by hand after steps change.
        /// </summary>
        public double CaloriesBurned
        {
            get
            {
                double stepLength = Preferences.Get("StepLength", 0.7);
                double weight = Preferences.Get("Weight", 70.0);
                double CaloryValue = weight * 0.57 / 1000;
                return AccumulatedSteps * stepLength * CaloryValue;
            }
        }

        /// <summary>
        /// Queued to the main thread without waiting. The count replaces the displayed total, and
        /// distance and calories are recomputed from it.
        /// </summary>
        private void OnUpdateUserStepEvent(int steps)
        {
            System.Console.WriteLine($"[DEBUG] Sensor detected steps: {steps}");
            MainThread.BeginInvokeOnMainThread(() =>
            {
                AccumulatedSteps = steps;

                double stepLength = Preferences.Get("StepLength", 0.7);
                KiloMeters = (steps * stepLength) / 1000;

                OnPropertyChanged(nameof(KiloMeters));
                OnPropertyChanged(nameof(CaloriesBurned));
            });
        }



        /// <summary>
        /// The goal comes from today's record. With no record today, yesterday's goal is carried
        /// forward and saved with UpdateStepGoal; with neither record the goal is 5000. A record
        /// whose goal is null also gives 5000.
        /// </summary>
        public async Task LoadStepGoal()
        {
            var currentStepCount = await _database.GetStepCountByDate(DateTime.Now);
            if (currentStepCount != null)
            {
                StepGoal = currentStepCount.StepGoal ?? 5000;
            }
            else
            {
                var previousStepCount = await _database.GetStepCountByDate(DateTime.Now.AddDays(-1));
                if (previousStepCount != null)
                {
                    StepGoal = previousStepCount.StepGoal ?? 5000;
                    await _database.UpdateStepGoal(StepGoal);
                }
                else
                {
                    StepGoal = 5000;
                }
            }
        }


        /// <summary>
        /// Lets the constructor start LoadStepGoal without awaiting it.
        /// </summary>
        private async void InitializeGoalAsync()
        {
            await LoadStepGoal();
        }
    }
}
