/*
 * Distinct integer request codes used across the Android code; no two constants share a value.
 */
namespace BeSafePlus.Platforms.Android
{
    public static class AndroidRequestCodes
    {
        public const int MidnightReport = 587;
        public const int MidnightReset = 921;
        public const int ActivityRecoqnition = 1234;
        public const int PostNotifications = 4321;
        public const int HealthCheck = 731;
    }
}
