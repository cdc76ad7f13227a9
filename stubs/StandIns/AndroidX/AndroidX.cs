// Stand-in of the AndroidX bindings the app uses: NotificationCompat's builder and WorkManager,
// whose enqueued work the phone's AndroidSystem runs.
using Android.App;
using Android.Content;
using StandIns;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public const int PriorityHigh = 1;

        /// <summary>
        /// The channel is not needed below Android 8.
        /// </summary>
        public sealed class Builder
        {
            private readonly Notification _notification = new();

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentTitle(string? title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string? text)
            {
                _notification.Text = text;
                return this;
            }

            /// <summary>
            /// These setters drop their arguments. Only the title and text reach the Notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetOngoing(bool ongoing) => this;

            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetPriority(int priority) => this;

            public Builder SetContentIntent(PendingIntent? intent) => this;

            /// <summary>
            /// Every call returns the same object, so later setter calls also change notifications
            /// built earlier. NotificationCompat builds a new Notification on each call.
            /// </summary>
            public Notification Build() => _notification;
        }
    }
}

namespace AndroidX.Work
{
    public sealed class WorkerParameters(int runAttemptCount)
    {
        public int RunAttemptCount { get; } = runAttemptCount;
    }

    public abstract class ListenableWorker(Context appContext, WorkerParameters workerParams)
    {
        public Context ApplicationContext { get; } = appContext;

        public int RunAttemptCount => workerParams.RunAttemptCount;

        public sealed class Result
        {
            private static readonly Result Success = new("SUCCESS"), Failure = new("FAILURE"), Retry = new("RETRY");
            private readonly string _name;

            private Result(string name)
            {
                _name = name;
            }

            public static Result InvokeSuccess() => Success;

            public static Result InvokeFailure() => Failure;

            public static Result InvokeRetry() => Retry;

            public override string ToString() => _name;
        }
    }

    public abstract class Worker(Context context, WorkerParameters workerParams) : ListenableWorker(context, workerParams)
    {
        public abstract Result DoWork();
    }

    public abstract class WorkRequest(Type workerType)
    {
        internal Type WorkerType { get; } = workerType;
    }

    public sealed class OneTimeWorkRequest : WorkRequest
    {
        private OneTimeWorkRequest(Type workerType) : base(workerType)
        {
        }

        public sealed class Builder(Type workerClass)
        {
            public Builder SetExpedited(OutOfQuotaPolicy policy) => this;

            /// <summary>
            /// The phone runs a retry at once rather than after the backoff.
            /// </summary>
            public Builder SetBackoffCriteria(BackoffPolicy backoffPolicy, Java.Time.Duration duration) => this;

            public OneTimeWorkRequest Build() => new(workerClass);
        }
    }

    public enum OutOfQuotaPolicy
    {
        RunAsNonExpeditedWorkRequest,
    }

    public enum BackoffPolicy
    {
        Exponential,
        Linear,
    }

    public sealed class WorkManager
    {
        private static readonly WorkManager Instance = new();

        public static WorkManager GetInstance(Context context) => Instance;

        public void Enqueue(WorkRequest request) => AndroidSystem.Enqueue(request);
    }
}
