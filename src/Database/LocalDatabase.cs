/*
 * Stores the app's data in one SQLite file in the app data directory through sqlite-net's async
 * connection. The constructor opens the connection and blocks until all five tables exist, and
 * failures are logged rather than thrown. The user table is read as a single row: every user read
 * takes the first row returned. Step counts and alerts are keyed by a local-date string in
 * yyyy-MM-dd form, and a new day's step goal carries over from the day before. SaveRedCapToken
 * clears the token table before it inserts, so each save replaces the stored token.
 */
using SQLite;
using BeSafePlus.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using static BeSafePlus.Sensors.SensorEventHandler;

namespace BeSafePlus.Database
{
    public class LocalDatabase : ILocalDatabase
    {
        private readonly SQLiteAsyncConnection _connection;
        private readonly ILogger<LocalDatabase> _logger;


        public LocalDatabase(ILogger<LocalDatabase> logger)
        {
            _logger = logger;

            // Use App data directory instead of Android specific directory
            var path = Path.Combine(FileSystem.AppDataDirectory, "BeSafePlus.db");
            
            try
            {
                // DateTime columns are stored as ticks, but the dates used in this class are kept
                // as formatted strings.
                _connection = new SQLiteAsyncConnection(path, storeDateTimeAsTicks: true);
                // Runs Initialise on the thread pool and blocks until it finishes, so the tables
                // exist before any method is called.
                Task.Run(async () => await Initialise()).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Database initialization failed");
            }
        }
        private async Task Initialise()
        {
            try
            {
                // Each CreateTableAsync creates its table if it is absent. All five are started
                // together and awaited as one below.
                var StepAlertTable = _connection.CreateTableAsync<StepAlert>(); // Table name is StepAlert
                var UserTable = _connection.CreateTableAsync<User>(); // Table name is User
                var StepCountTable = _connection.CreateTableAsync<StepCount>(); // Table name is StepCount
                var ActivityTable = _connection.CreateTableAsync<ActivityLevel>();
                var RedCapTokenTable = _connection.CreateTableAsync<RedCapToken>(); // Table name is RedCapToken

                await Task.WhenAll(StepAlertTable, UserTable, StepCountTable, ActivityTable, RedCapTokenTable);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Table creation failed");
                // Continue execution even if some tables fail
            }
        }


        /**
        * User operations
        **/
        public async Task UpdateUser(User user)
        {
            // The passed object takes the first row's Id, so all of that row's columns are
            // overwritten with the new values. Nothing happens if no user exists.
            var existingUser = await _connection.Table<User>().FirstOrDefaultAsync();

            if (existingUser != null)
            {
                user.Id = existingUser.Id;
                await _connection.UpdateAsync(user);
            }
        }

        public async Task SetUserId()
        {
            // Each call inserts another row with the current ticks as its Id, but user reads only
            // take the first row returned.
            var id = DateTime.Now.Ticks;

            var user = new User
            {
                Id = id
            };

            await _connection.InsertAsync(user);
        }

        public async Task SetUserALTId(string altId)
        {
            // Does nothing if no user row exists.
            var user = await GetUser();

            if (user != null)
            {
                user.AltId = altId;
                await _connection.UpdateAsync(user);
            }
        }

        public async Task<User?> GetUser()
        {
            return await _connection.Table<User>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Applies newValue to the first user row through setValue and returns the count of rows
        /// updated, or 0 when there is no user.
        /// </summary>
        public async Task<int> UpdateUserAttribute(Func<User, object> getValue, Action<User, object> setValue, object newValue)
        {
            User existingUser = await _connection.Table<User>().FirstOrDefaultAsync();
            if (existingUser != null)
            {
                setValue(existingUser, newValue);
                return await _connection.UpdateAsync(existingUser);
            }
            return 0;
        }

        public async Task UpdateUserName(string newName)
        {
            await UpdateUserAttribute(u => u.Name, (u, v) => u.Name = (string)v, newName);
        }

        public async Task UpdateUserGender(string newGender)
        {
            await UpdateUserAttribute(u => u.Gender, (u, v) => u.Gender = (string)v, newGender);
        }

        public async Task UpdateUserAge(string newAge)
        {
            await UpdateUserAttribute(u => u.Age, (u, v) => u.Age = (string)v, newAge);
        }

        public async Task UpdateUserHeight(string newHeight)
        {
            await UpdateUserAttribute(u => u.Height, (u, v) => u.Height = (string)v, newHeight);
        }

        public async Task UpdateUserWeight(string newWeight)
        {
            await UpdateUserAttribute(u => u.Weight, (u, v) => u.Weight = (string)v, newWeight);
        }

        /**
         * StepCount operations
         */
        public async Task<int> CreateOrUpdateStepCount(int steps)
        {
            // Dates are local-time strings, so a day turns over at local midnight.
            string dateString = DateTime.Now.ToString("yyyy-MM-dd");
            // Get yesterday's date string.
            string previousDateString = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");

            // The given value replaces the stored Steps for today; it is a running total, not an
            // amount to add.
            var existingStepCount = await _connection.Table<StepCount>().FirstOrDefaultAsync(sc => sc.Date == dateString);

            if (existingStepCount != null)
            {
                // Update steps count
                existingStepCount.Steps = steps;
                return await _connection.UpdateAsync(existingStepCount);
            }

            // Create new step count, if there is no step count for the current day.
            // 1. Find stepcount for previous day.
            var previousCount = await _connection.Table<StepCount>().FirstOrDefaultAsync(sc => sc.Date == previousDateString);

            // if yesterday was null, default to 5000 steps.
            var newStepGoal = previousCount?.StepGoal != null ? previousCount.StepGoal.Value : 5000;

            // Example: yesterday's goal was 7000 and today's first call passes 120, so the new row
            // is {today, 120, 7000}. If yesterday has no row, the goal resets to 5000 even when
            // earlier days had a different goal.
            var newStepCount = new StepCount
            {
                Date = dateString,
                Steps = steps,
                StepGoal = newStepGoal,
            };
            // InsertAsync returns the number of rows inserted, not the new row's key.
            return await _connection.InsertAsync(newStepCount);
        }

        /**
        * Step Alert Operations
        **/
        // Create a StepAlert for the current day.
        public async Task<int> CreateStepAlert(StepAlert stepalert)
        {
            // Set current day, instead of just any insert.
            stepalert.Date = DateTime.Now.ToString("yyyy-MM-dd");
            // There is no check for an alert already saved today, so one date can hold several
            // alerts, and a read by date gets whichever comes first.
            return await _connection.InsertAsync(stepalert);
        }

        /**
        * DeleteUser
        **/
        public async Task<int> DeleteUser(User user)
        {
            // The row is matched on the primary key of the passed user.
            return await _connection.DeleteAsync(user);
        }

        /**
        *  GetStepCountByDate
        **/
        public async Task<StepCount?> GetStepCountByDate(DateTime date)
        {
            // Convert the DateTime object to a string in the format "yyyy-MM-dd"
            string dateString = date.ToString("yyyy-MM-dd");

            // Retrieve the StepCount for the given date
            return await _connection.Table<StepCount>()
                                         .Where(f => f.Date == dateString)
                                         .FirstOrDefaultAsync();
        }

        /**
       *  GetStepAlertByDate
        **/
        public async Task<StepAlert> GetStepAlertByDate(DateTime date)
        {
            // Convert the DateTime object to a string in the format "yyyy-MM-dd"
            string dateString = date.ToString("yyyy-MM-dd");

            // Retrieve the StepAlert for the given date
            return await _connection.Table<StepAlert>()
                                         .Where(f => f.Date == dateString)
                                         .FirstOrDefaultAsync();
        }


        /**
        * Update StepGoal
        **/
        public async Task<int> UpdateStepGoal(int stepGoal)
        {
            // Sets today's goal, or creates today's row with 0 steps so later step updates keep
            // this goal. The next day's first row inherits it through CreateOrUpdateStepCount.
            var dateString = DateTime.Now.ToString("yyyy-MM-dd");

            var existingStepCount = await _connection.Table<StepCount>().FirstOrDefaultAsync(sc => sc.Date == dateString);

            if (existingStepCount != null)
            {
                existingStepCount.StepGoal = stepGoal;
                return await _connection.UpdateAsync(existingStepCount);
            }

            var day = new StepCount
            {
                Date = dateString,
                Steps = 0,
                StepGoal = stepGoal,
            };
            return await _connection.InsertAsync(day);
        }

        /**
        Save and flush ActivityLevel
        **/
        public async Task SaveActivityLevel(UserActivityState userActivityState, DateTime timeOfActivityChange)
        {
            // Each state change appends a row holding the state name and a second-precision local
            // time string.
            await _connection.InsertAsync(new ActivityLevel() { UserActivityLevel = userActivityState.ToString(), Time = timeOfActivityChange.ToString("yyyy-MM-dd HH:mm:ss") });
        }

        public async Task FlushActivityLevel()
        {
            // Deletes every logged activity row. The log grows until this is called.
            await _connection.DeleteAllAsync<ActivityLevel>();
        }

        /**
        *  GetUserInformation
        **/
        public async Task<string> GetName()
        {
            var user = await _connection.Table<User>().FirstOrDefaultAsync();
            // Returns "Unknown" when there is no user or the field is null. The four getters below
            // follow the same pattern.
            return user?.Name ?? "Unknown";
        }
        public async Task<string> GetGender()
        {
            var user = await _connection.Table<User>().FirstOrDefaultAsync();
            return user?.Gender ?? "Unknown";
        }
        public async Task<string> GetAge()
        {
            var user = await _connection.Table<User>().FirstOrDefaultAsync();
            return user?.Age ?? "Unknown";
        }
        public async Task<string> GetHeight()
        {
            var user = await _connection.Table<User>().FirstOrDefaultAsync();
            return user?.Height ?? "Unknown";
        }
        public async Task<string> GetWeight()
        {
            var user = await _connection.Table<User>().FirstOrDefaultAsync();
            return user?.Weight ?? "Unknown";
        }

        public async Task<List<ActivityLevel>> GetTodaysActivity()
        {
            // Returns every logged row with no date filter, so it covers only today if the log is
            // flushed each day.
            return await _connection.Table<ActivityLevel>().ToListAsync();
        }

        public async Task<RedCapToken?> GetRedCapToken()
        {
            // Returns the first stored token row, or null if none has been saved.
            return await _connection.Table<RedCapToken>().FirstOrDefaultAsync();
        }

        public async Task SaveRedCapToken(string redCapToken)
        {
            // Existing rows are cleared first, so the table holds only the token inserted below.
            if (await GetRedCapToken() is not null)
            {
                await _connection.DeleteAllAsync<RedCapToken>();
            }

            // Example: "ABC::E" gives the token "ABC" and the endpoint "E". Text without "::"
            // becomes the token with the default endpoint, and any parts after the second are
            // ignored.
            var parts = redCapToken.Split("::");
            var token = parts[0];
            var endpoint = parts.Length > 1 ? parts[1] : "https://redcap.example/api/";

            await _connection.InsertAsync(new RedCapToken { Token = token, Endpoint = endpoint });
        }

        // Deletes all local data.
        public async Task DeleteAllLocalData()
        {
            // Empties the five tables concurrently; the tables themselves remain.
            await Task.WhenAll(
                _connection.DeleteAllAsync<StepAlert>(),
                _connection.DeleteAllAsync<User>(),
                _connection.DeleteAllAsync<StepCount>(),
                _connection.DeleteAllAsync<ActivityLevel>(),
                _connection.DeleteAllAsync<RedCapToken>()
            );
        }
    }
}
