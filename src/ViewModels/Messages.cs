/*
 * Message types for the CommunityToolkit MVVM messenger, each carrying one boolean flag.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BeSafePlus.ViewModels
{
        public class WalkingIconVisibilityChangedMessage
        {
            public bool IsEnabled { get; set; }
        }

        public class ActivityHistoryChangedMessage
        {
            public bool IsEnabled { get; set; }
        }

        public class CircleVisibilityChangedMessage
        {
            public bool IsEnabled { get; set; }
        }

        /// <summary>
        /// Unlike the other messages, this one carries its flag through ValueChangedMessage, so
        /// receivers read it from Value, and it is fixed at construction.
        /// </summary>
        public class ProgressChangedMessage(
            bool isEnabled
            ) : ValueChangedMessage<bool>(isEnabled);

        public class DistanceChangedMessage
        {
            public bool IsEnabled { get; set; }
        }

        public class DailyGoalVisibilityChangedMessage
        {
            public bool IsEnabled { get; set; }
        }
        public class CaloriesVisibilityChangedMessage
        {
            public bool IsEnabled { get; set; }
        }
}
