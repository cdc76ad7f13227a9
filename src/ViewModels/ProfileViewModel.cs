/*
 * Holds the profile fields as bindable strings. LoadProfile fills them from the local database;
 * until it is called they are null. Each setter raises PropertyChanged only when the value
 * changes, and the public setters let a binding write edits back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using BeSafePlus.Database;

namespace BeSafePlus.ViewModels
{
    public class ProfileViewModel : ObservableObject
    {
        private readonly ILocalDatabase _database;

        private string _profileName;
        private string _selectedGender;
        private string _profileAge;
        private string _profileHeight;
        private string _profileWeight;

        public ProfileViewModel(ILocalDatabase database)
        {
            _database = database;
        }

        /// <summary>
        /// The five reads run one after another, and each property updates the view as soon as its
        /// own value arrives.
        /// </summary>
        public async Task LoadProfile()
        {
            ProfileName = await _database.GetName();
            SelectedGender = await _database.GetGender();
            ProfileAge = await _database.GetAge();
            ProfileHeight = await _database.GetHeight();
            ProfileWeight = await _database.GetWeight();
        }

        public string ProfileName
        {
            get => _profileName;
            set => SetProperty(ref _profileName, value);
        }

        public string SelectedGender
        {
            get => _selectedGender;
            set => SetProperty(ref _selectedGender, value);
        }

        public string ProfileAge
        {
            get => _profileAge;
            set => SetProperty(ref _profileAge, value);
        }

        public string ProfileHeight
        {
            get => _profileHeight;
            set => SetProperty(ref _profileHeight, value);
        }

        public string ProfileWeight
        {
            get => _profileWeight;
            set => SetProperty(ref _profileWeight, value);
        }
    }
}
