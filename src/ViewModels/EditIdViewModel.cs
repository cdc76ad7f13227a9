/*
 * Saves the entered ID to the local database, using an empty string in place of null. It then
 * navigates to the settings page and asks that page to refresh if it is the one now shown.
 */
using BeSafePlus.Database;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BeSafePlus.ViewModels
{
    public partial class EditIdViewModel(ILocalDatabase localDatabase) : ObservableObject
    {
        private readonly ILocalDatabase _localDatabase = localDatabase;

        [ObservableProperty]
        public string newId = string.Empty;

        [RelayCommand]
        public async Task SaveNewId()
        {
            await _localDatabase.SetUserALTId(NewId ?? "");
            await Shell.Current.GoToAsync("//SettingsPage");
            if (Shell.Current.CurrentPage is SettingsPage settingsPage)
            {
                settingsPage.ForceRefresh();
            }
        }
    }
}
