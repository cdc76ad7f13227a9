/*
 * Declares the app's local storage: the user profile and its fields, per-day step counts and
 * goals, step alerts, a log of activity-state changes, and the REDCap token with its endpoint.
 * LocalDatabase implements it, and RedCapClient reads the user and token through it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BeSafePlus.Models;
using static BeSafePlus.Sensors.SensorEventHandler;

namespace BeSafePlus.Database
{
    public interface ILocalDatabase
    {
        // User operations
        Task SetUserId();
        Task SetUserALTId(string altId);
        Task UpdateUser(User user);
        Task<User> GetUser();
        Task UpdateUserName(string newName);
        Task UpdateUserGender(string newGender);
        Task UpdateUserAge(string newAge);
        Task UpdateUserHeight(string newHeight);
        Task UpdateUserWeight(string newWeight);

        // StepCount operations
        Task<int> CreateOrUpdateStepCount(int stepCount);
        Task<int> UpdateStepGoal(int stepGoal);

        // Step Alert Operations
        Task<int> CreateStepAlert(StepAlert stepalert);
        Task<int> DeleteUser(User user);
        Task<StepCount?> GetStepCountByDate(DateTime date);
        Task<StepAlert?> GetStepAlertByDate(DateTime date);
        Task SaveActivityLevel(UserActivityState userActivityState, DateTime timeOfActivityChange);
        /// <summary>
        /// Removes the whole activity-state log, not only one day's entries.
        /// </summary>
        Task FlushActivityLevel();
        Task<string> GetName();
        Task<string> GetGender();
        Task<string> GetAge();
        Task<string> GetHeight();
        Task<string> GetWeight();
        Task<List<ActivityLevel>> GetTodaysActivity();

        Task<RedCapToken?> GetRedCapToken();

        /// <summary>
        /// Takes the raw token text, which may carry an endpoint after a "::" separator.
        /// </summary>
        Task SaveRedCapToken(string redCapToken);

        Task DeleteAllLocalData();
    }
}
