namespace BeSafePlus.Messages;

public static class BeSafeMessage
{
    // Indicates terms are accepted and permissions are granted
    public class TermsAccepted(bool hasPermissions)
    {
        public bool HasPermissions { get; set; } = hasPermissions;
    }
}
