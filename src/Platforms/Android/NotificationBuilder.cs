/*
 * Posts a status-bar notification on Android. It first registers the "besafe" channel that the
 * notification is posted to, then builds the notification with the AndroidX compat builder.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using AndroidX.Core.App;

namespace BeSafePlus.Platforms.Android
{
    public static class NotificationBuilder
    {
        public static void PostNotification(string title, string content, string description = "")
        {
            var channelId = "besafe";
            var appContext = global::Android.App.Application.Context;

            var notificationManager = appContext.GetSystemService(Context.NotificationService) as NotificationManager;

            // The channel is registered under the id the notification is posted to, since Android
            // 8 and later drop a notification whose channel does not exist.
            var channel = new NotificationChannel(channelId, "BeSafePlus", NotificationImportance.Default);
            channel.Description = description;
            // Android allows an existing channel to be created again, so this runs on every call.
            // With no notification service, both this step and the post are skipped.
            notificationManager?.CreateNotificationChannel(channel);

            var builder = new NotificationCompat.Builder(appContext, channelId)
                .SetContentTitle(title)
                .SetContentText(content)
                .SetSmallIcon(2131165410)
                .SetPriority(NotificationCompat.PriorityHigh)
                .SetOngoing(true)
                .SetAutoCancel(true);

            // The fixed id 1000 makes each call replace the notification left by the previous call
            // instead of adding another one.
            notificationManager?.Notify(1000, builder.Build());
        }
    }
}
