using BeSafePlus.Database;
using BeSafePlus.Models;
using Microsoft.Extensions.DependencyInjection;
using System.Numerics;

#if ANDROID
using BeSafePlus.Platforms.Android;
using BeSafePlus.Services;
using BeSafePlus.Services.Interfaces;
#endif

namespace BeSafePlus.Sensors
{
    public class SensorEventHandler
    {
        private readonly IActivityTrackingSensor _sensor;
        private readonly ILocalDatabase _localDatabase;
        private readonly IReportService _reportService;

        private const float ALPHA = 0.8f;
        private const int CONSECUTIVE_STATE_LIMIT = 10;

        private float PHONE_LAYING_STILL_THRESHOLD;

        private float USING_PHONE_THRESHOLD;

        private float WALKING_WITH_PHONE_IN_HAND_THRESHOLD;

        private float WALKING_THRESHOLD;

        
        private bool _changeInActivityLevel = false;
        private int counter = 0;
        private int _stateConsecutiveCounter = 0;
        private DateTime LastSaveTimeStamp { get; set; } = DateTime.Now;


        private float[] _gravity = new float[3];
        private float[] _linear_acceleration = new float[3];
        public UserActivityState InternalUserAcitivityState = UserActivityState.PhoneInUse;
        public UserActivityState TrueUserAcitivityState = UserActivityState.PhoneInUse;

        public enum UserActivityState
        {
            Stationary,
            PhoneInUse,
            Active
        }

        public event Action<int> UserStepEvent;

        public SensorEventHandler(IActivityTrackingSensor trackingSensor, ILocalDatabase database)
        {
            _localDatabase = database;

            _sensor = trackingSensor;
            _sensor.StepCounterChangeEvent += OnStepCounterChange;
            _sensor.AccelerometerChangeEvent += OnAccelerometerChange;
            _sensor.ResetStepCountEvent += OnResetDailySteps;

            SetThresholds();

            var services = IPlatformApplication.Current?.Services;

            _reportService = services?.GetService<IReportService>();
        }

        public int DailySteps { get; set; }

        private async void OnStepCounterChange(int steps, DateTime timeOfEvent)
        {
            DailySteps += steps;

            SendDailyStepUpdate();

            if ((timeOfEvent - LastSaveTimeStamp).TotalSeconds >= 10)
            {
                await _localDatabase.CreateOrUpdateStepCount(DailySteps);
                LastSaveTimeStamp = timeOfEvent;
            }
        }

        private void SendDailyStepUpdate()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                UserStepEvent?.Invoke(DailySteps);
            });
        }

        public async Task InitializeDailyStepsAsync()
        {
            if (this.DailySteps == 0)
            {
                var stepCountEntity = await _localDatabase.GetStepCountByDate(DateTime.Now);

                this.DailySteps += stepCountEntity?.Steps ?? 0;
                SendDailyStepUpdate();
            }
        }

        private async Task OnResetDailySteps()
        {
            this.DailySteps = 0;
            SendDailyStepUpdate();

            if (_localDatabase != null)
            {
                await _localDatabase.CreateOrUpdateStepCount(DailySteps);
                LastSaveTimeStamp = DateTime.Now;
            }
        }

        public int GetCurrentSteps()
        {
            return DailySteps;
        }

        public void ResetSteps()
        {
            DailySteps = 0;
            SendDailyStepUpdate();
        }

        private void OnAccelerometerChange(float x, float y, float z, DateTime timeOfEvent)
        {
            _gravity[0] = ALPHA * _gravity[0] + (1 - ALPHA) * x;
            _gravity[1] = ALPHA * _gravity[1] + (1 - ALPHA) * y;
            _gravity[2] = ALPHA * _gravity[2] + (1 - ALPHA) * z;

            _linear_acceleration[0] = x - _gravity[0];
            _linear_acceleration[1] = y - _gravity[1];
            _linear_acceleration[2] = z - _gravity[2];

            float linear_acceleration_magnitude = MathF.Sqrt(_linear_acceleration[0] * _linear_acceleration[0] +
                                       _linear_acceleration[1] * _linear_acceleration[1] +
                                       _linear_acceleration[2] * _linear_acceleration[2]);


            if (linear_acceleration_magnitude < PHONE_LAYING_STILL_THRESHOLD)
            {
                if (this.InternalUserAcitivityState == UserActivityState.Stationary)
                    _stateConsecutiveCounter++;
                else
                    _stateConsecutiveCounter = 1;

                if (_stateConsecutiveCounter == CONSECUTIVE_STATE_LIMIT && this.TrueUserAcitivityState != UserActivityState.Stationary)
                {
                    this.TrueUserAcitivityState = UserActivityState.Stationary;
                    _changeInActivityLevel = true;
                }
                InternalUserAcitivityState = UserActivityState.Stationary;
            }
            else if (linear_acceleration_magnitude >= PHONE_LAYING_STILL_THRESHOLD && linear_acceleration_magnitude < USING_PHONE_THRESHOLD)
            {
                if (InternalUserAcitivityState == UserActivityState.PhoneInUse)
                    _stateConsecutiveCounter++;
                else
                    _stateConsecutiveCounter = 1;

                if (_stateConsecutiveCounter == CONSECUTIVE_STATE_LIMIT && this.TrueUserAcitivityState != UserActivityState.PhoneInUse)
                {
                    this.TrueUserAcitivityState = UserActivityState.PhoneInUse;
                    _changeInActivityLevel = true;
                }
                InternalUserAcitivityState = UserActivityState.PhoneInUse;
            }
            else if (linear_acceleration_magnitude < WALKING_THRESHOLD && linear_acceleration_magnitude >= USING_PHONE_THRESHOLD)
            {
                if (InternalUserAcitivityState == UserActivityState.Active)
                    _stateConsecutiveCounter++;
                else
                    _stateConsecutiveCounter = 1;

                if (_stateConsecutiveCounter == CONSECUTIVE_STATE_LIMIT && this.TrueUserAcitivityState != UserActivityState.Active)
                {
                    this.TrueUserAcitivityState = UserActivityState.Active;
                    _changeInActivityLevel = true;
                }
                InternalUserAcitivityState = UserActivityState.Active;
            }

            if (_changeInActivityLevel)
            {
                _localDatabase.SaveActivityLevel(this.TrueUserAcitivityState, DateTime.Now);
                _changeInActivityLevel = false;
            }
        }

        private void SetThresholds()
        {
            PHONE_LAYING_STILL_THRESHOLD = 0.0592f;
            USING_PHONE_THRESHOLD = 1.592091f;
            WALKING_WITH_PHONE_IN_HAND_THRESHOLD = 3.82225f;
            WALKING_THRESHOLD = 15.3f;
        }
    }
}
