/*
 * Contract for switching the app's visual theme between dark and light modes.
 */
namespace BeSafePlus.Services;
public interface IUIService
{
    void ApplyTheme(bool isDarkMode);
}
