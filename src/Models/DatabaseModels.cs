/*
 * Defines the SQLite tables for step alerts, daily step counts, activity-level samples, a token
 * with its endpoint, and the user profile.
 */
using SQLite;

namespace BeSafePlus.Models
{
    public class StepAlert
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Dates and times are kept as strings; ActivityLevel.Time is later parsed with the format
        /// yyyy-MM-dd HH:mm:ss.
        /// </summary>
        public string? Date { get; set; }
        public string? QuestionnaireResponse { get; set; }
    }

    public class StepCount
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string? Date { get; set; }
        public int Steps { get; set; }
        public int? StepGoal { get; set; }
    }

    public class ActivityLevel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string UserActivityLevel { get; set; } = string.Empty;
        public string Time { get; set; } = string.Empty;
    }

    public class RedCapToken
    {
        /// <summary>
        /// The token itself is the primary key, so there is one row per distinct token.
        /// </summary>
        [PrimaryKey]
        public string? Token { get; set; }
        public string? Endpoint { get; set; }
    }

    public class User
    {
        /// <summary>
        /// Not auto-incremented, so the caller must supply the id.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }
        public string? AltId { get; set; }

        /// <summary>
        /// Every profile text field starts with the same default text until a value is set.
        /// </summary>
        public string Name { get; set; } = "Ikke oplyst";
        public string Gender { get; set; } = "Ikke oplyst";
        public string Age { get; set; } = "Ikke oplyst";
        public string Height { get; set; } = "Ikke oplyst";
        public string Weight { get; set; } = "Ikke oplyst";
    }
}
