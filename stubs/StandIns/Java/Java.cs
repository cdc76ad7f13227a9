// Stand-in of the Java.Lang and Java.Time bindings the app uses.
namespace Java.Lang
{
    public class Object
    {
    }

    /// <summary>
    /// Thrown where the app calls a method this phone's Android version does not have.
    /// </summary>
    public class NoSuchMethodError(string message) : Exception(message)
    {
    }
}

namespace Java.Time
{
    public sealed class Duration(TimeSpan value)
    {
        public TimeSpan Value { get; } = value;

        public static Duration OfMinutes(long minutes) => new(TimeSpan.FromMinutes(minutes));
    }
}
