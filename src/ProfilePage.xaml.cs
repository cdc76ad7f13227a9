using BeSafePlus.ViewModels;

namespace BeSafePlus;

public partial class ProfilePage : ContentPage
{
    private readonly ProfileViewModel _vm;

    public ProfilePage(ProfileViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
        _vm = vm;
    }

    /// <summary>
    /// The profile is read again on every appearance, so a profile saved in the settings shows the
    /// next time the tab opens.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.LoadProfile();
    }
}
