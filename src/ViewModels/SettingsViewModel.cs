/*
 * Backs a settings screen by keeping seven dashboard display switches in step with device
 * Preferences and broadcasting every change through WeakReferenceMessenger so other screens can
 * react. It also edits the user profile and daily step goal through ILocalDatabase after
 * validating the text the user typed, and it applies the light or dark theme. Which
 * consent-related controls are shown is worked out from the stored usage type and accepted-terms
 * flag. The constructor loads the switches first, then the goal placeholder, the theme and the
 * usage visibility. The two withdrawal commands clear Preferences and local data, show a
 * confirmation popup, hide the consent controls and stop background work.
 */
using BeSafePlus.Services;
using BeSafePlus.Services.Interfaces;
using BeSafePlus.Views;
using CommunityToolkit.Maui.Views;
using BeSafePlus.Database;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using BeSafePlus.Models;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using System.Threading.Tasks;
using System.Globalization;
using System.Transactions;


namespace BeSafePlus.ViewModels;

public partial class SettingsViewModel : ObservableObject
{
	//service
	private readonly IReportService _reportservice;
    private readonly ILocalDatabase _database;
	private readonly IUIService _UIService;
	/// <summary>
	/// Taken from the running application rather than injected, so it is null whenever
	/// IPlatformApplication.Current is null; every use here goes through the null-conditional
	/// operator.
	/// </summary>
	IServiceProvider _serviceProvider;

    // Fields
    private bool _isWalkingIconEnabled;
    private bool _isWalkingIconDisabled;
    private bool _isActivityHistoryEnabled;
    private bool _isActivityHistoryDisabled;
    private bool _isCircleEnabled;
    private bool _isCircleDisabled;
    private bool _isProgressEnabled;
    private bool _isProgressDisabled;
    private bool _isDistanceEnabled;
    private bool _isDistanceDisabled;
    private bool _isDailyGoalEnabled;
    private bool _isDailyGoalDisabled;
    private bool _isCaloriesEnabled;
    private bool _isCaloriesDisabled;
	/// <summary>
	/// Raw text from the goal entry; it is only turned into a number inside SaveStepGoal.
	/// </summary>
	private string _newStepGoal;
    
	private bool _isProfilePopupVisible;
	private bool _isGoalPopupVisible;

	/// <summary>
	/// Recomputed by UpdateUsageTypeVisibility and SetItemVisibility, and forced to false whenever
	/// HasWithdrawnConsent changes; the same holds for the two flags below.
	/// </summary>
	[ObservableProperty]
	private bool showWithdrawnConsentButton;

	[ObservableProperty]
	private bool showClinicalElements;

	[ObservableProperty]
	private bool showPersonalUseButton;

    private bool _isTokenScanNeeded;
    private bool _isPersonalUseSelected;
    private bool _isClinicalUseSelected;

    private bool _isWithdrawConsentPopupVisible;
    private bool _isWithdrawPersonalUsePopupVisible;
    private bool _hasWithdrawnConsent;


	/// <summary>
	/// Every change passes through OnIsDarkModeChanged, which stores the value and switches the app
	/// theme.
	/// </summary>
	[ObservableProperty]
	private bool isDarkMode;

	[ObservableProperty]
    private string newProfileName;

    [ObservableProperty]
    private bool isMaleSelected;

    [ObservableProperty]
    private bool isFemaleSelected;

    [ObservableProperty]
    private bool isOtherSelected;

    /// <summary>
    /// Kept in step with the three radio flags above through OnSelectedGenderChanged; it also
    /// decides StepLength.
    /// </summary>
    [ObservableProperty]
    private string selectedGender;

    /// <summary>
    /// Derived from SelectedGender and written to Preferences under "StepLength" each time the
    /// gender changes.
    /// </summary>
    [ObservableProperty]
    private double stepLength;

    [ObservableProperty]
    private string newProfileAge;

    [ObservableProperty]
    private string newProfileHeight;

    [ObservableProperty]
    private string newProfileWeight;

    public string NewStepGoal
    {
        get => _newStepGoal;
        set => SetProperty(ref _newStepGoal, value);
    }


	public bool IsProfilePopupVisible
	{
		get => _isProfilePopupVisible;
		set => SetProperty(ref _isProfilePopupVisible, value);
	}

    public bool IsGoalPopupVisible
	{
		get => _isGoalPopupVisible;
		set => SetProperty(ref _isGoalPopupVisible, value);
	}

	/// <summary>
	/// Only puts placeholder text into the entry and reads no stored goal; SaveStepGoal rejects
	/// that text because it is not an integer.
	/// </summary>
	private async void LoadCurrentGoal()
	{
		NewStepGoal = "Indtast antal skridt"; //Default value
	}

    public SettingsViewModel(ILocalDatabase database, IUIService uIService)
	{
		_serviceProvider = IPlatformApplication.Current?.Services;

		// Resolved from the container rather than injected, so it stays null when there is no
		// provider or no registration.
		_reportservice = _serviceProvider?.GetService<IReportService>();

		_database = database;
        // Each of these setters also sends its message and writes the key back, so loading
        // broadcasts the current states; a missing key counts as false.
        IsWalkingIconEnabled = Preferences.Get("IsWalkingIconEnabled", false);
        IsActivityHistoryEnabled = Preferences.Get("IsActivityHistoryEnabled", false);
        IsCircleEnabled = Preferences.Get("IsCircleEnabled", false);
        IsProgressEnabled = Preferences.Get("IsProgressEnabled", false);
        IsDistanceEnabled = Preferences.Get("IsDistanceEnabled", false);
        // Assigning false here runs the setter's cascade, switching Progress and Circle off even
        // if their stored values, loaded just above, were true.
        IsDailyGoalEnabled = Preferences.Get("IsDailyGoalEnabled", false);
        IsCaloriesEnabled = Preferences.Get("IsCaloriesEnabled", false);
		if (!IsDailyGoalEnabled)
		{
			IsProgressEnabled = false;
		}

		LoadCurrentGoal();
		// This runs before _UIService is assigned, so the ApplyTheme call inside
		// OnIsDarkModeChanged is skipped during construction. Also, if the stored theme is light,
		// false equals the field default and the change hook does not fire at all.
		SetThemeToggle();

        _UIService = uIService;

		UpdateUsageTypeVisibility();
    }
    
    /// <summary>
    /// The setter ignores SetProperty's result, so every assignment sends the message and writes
    /// Preferences, even when the value is unchanged; the other Enabled properties behave the same
    /// way.
    /// </summary>
    public bool IsWalkingIconEnabled
    {
        get => _isWalkingIconEnabled;
        set
        {
            SetProperty(ref _isWalkingIconEnabled, value);
            WeakReferenceMessenger.Default.Send(new WalkingIconVisibilityChangedMessage{IsEnabled = value});
                   
            // Hvis nødvendigt, gem også i Preferences
            Preferences.Set("IsWalkingIconEnabled", value);
        }
    }

    public bool IsWalkingIconDisabled
    {
        get => _isWalkingIconDisabled;
        set => SetProperty(ref _isWalkingIconDisabled, value);
    }

    public bool IsActivityHistoryEnabled
    {
        get => _isActivityHistoryEnabled;
        set
        {
            SetProperty(ref _isActivityHistoryEnabled, value);
            WeakReferenceMessenger.Default.Send(new ActivityHistoryChangedMessage{IsEnabled = value});

            Preferences.Set("IsActivityHistoryEnabled", value);
        }
    }

    public bool IsActivityHistoryDisabled
    {
        get => _isActivityHistoryDisabled;
        set => SetProperty(ref _isActivityHistoryDisabled, value);
    }

    public bool IsCircleEnabled
    {
        get => _isCircleEnabled;
        set
        {
            SetProperty(ref _isCircleEnabled, value);
            // Sends the field rather than value; after SetProperty the two are equal.
            WeakReferenceMessenger.Default.Send(new CircleVisibilityChangedMessage { IsEnabled = _isCircleEnabled });

            Preferences.Set("IsCircleEnabled", value);
        }
    }

    public bool IsCircleDisabled
    {
        get => _isCircleDisabled;
        set => SetProperty(ref _isCircleDisabled, value);
    }

    public bool IsProgressEnabled
    {
        get => _isProgressEnabled;
        set
        {
            SetProperty(ref _isProgressEnabled, value);
            // Unlike the other messages, this one receives the flag through its constructor.
            WeakReferenceMessenger.Default.Send(new ProgressChangedMessage(value));
            Preferences.Set("IsProgressEnabled", value);
        }
    }

    public bool IsProgressDisabled
    {
        get => _isProgressDisabled;
        set => SetProperty(ref _isProgressDisabled, value);
    }

    public bool IsDistanceEnabled
    {
        get => _isDistanceEnabled;
        set
        {
            SetProperty(ref _isDistanceEnabled, value);
            WeakReferenceMessenger.Default.Send(new DistanceChangedMessage {IsEnabled = value});
            Preferences.Set("IsDistanceEnabled", value);
        }
    }

    public bool IsDistanceDisabled
    {
        get => _isDistanceDisabled;
        set => SetProperty(ref _isDistanceDisabled, value);
    }

    public bool IsDailyGoalEnabled
    {
        get => _isDailyGoalEnabled;
        set
        {
            SetProperty(ref _isDailyGoalEnabled, value);
            WeakReferenceMessenger.Default.Send(new DailyGoalVisibilityChangedMessage { IsEnabled = value });
			// Turning the daily goal off also turns Progress and Circle off, each sending its own
			// message before this key is saved. Turning it back on does not restore them.
			if (!value)
			{
				IsProgressEnabled = false;
				IsCircleEnabled = false;
			}
            Preferences.Set("IsDailyGoalEnabled", value);
        }
    }

    public bool IsDailyGoalDisabled
    {
        get => _isDailyGoalDisabled;
        set => SetProperty(ref _isDailyGoalDisabled, value);
    }

    public bool IsCaloriesEnabled
    {
        get => _isCaloriesEnabled;
        set
        {
            SetProperty(ref _isCaloriesEnabled, value);
            WeakReferenceMessenger.Default.Send(new CaloriesVisibilityChangedMessage {IsEnabled = value});

            Preferences.Set("IsCaloriesEnabled", value);
        }
    }

    public bool IsCaloriesDisabled
    {
        get => _isCaloriesDisabled;
        set => SetProperty(ref _isCaloriesDisabled, value);
    }

    /// <summary>
    /// The getter ignores the backing field and reads Preferences on every call. It returns false
    /// only for the stored value "Personlig brug", so an empty or missing usage type gives true.
    /// </summary>
    public bool IsTokenScanNeeded
    {
        get 
        {
            string storedUsageType = Preferences.Get("SelectedUsageType", string.Empty);
            if (storedUsageType == "Personlig brug")
            {
                return false;
            }
            return true;
        }
        set => SetProperty(ref _isTokenScanNeeded, value);
    }

    /// <summary>
    /// Raising IsTokenScanNeeded makes bindings read it again; the selection itself is not written
    /// to Preferences, so that getter still depends only on the stored type.
    /// </summary>
    public bool IsPersonalUseSelected
    {
        get => _isPersonalUseSelected;
        set
        {
            if (_isPersonalUseSelected != value)
            {
                _isPersonalUseSelected = value;
                OnPropertyChanged(nameof(IsPersonalUseSelected));
                OnPropertyChanged(nameof(IsTokenScanNeeded));
            }
        }
    }

    public bool IsClinicalUseSelected
    {
        get => _isClinicalUseSelected;
        set 
        {
            if (_isClinicalUseSelected != value)
            {
                _isClinicalUseSelected = value;
                OnPropertyChanged(nameof(IsClinicalUseSelected));               
                OnPropertyChanged(nameof(IsTokenScanNeeded));
            }
        }
    }

    /// <summary>
    /// Writes the backing fields directly and then raises each notification itself. With no stored
    /// type, the "NA" fallback hides all three consent controls. For example, "Klinisk brug" with
    /// AcceptedTerms true shows the withdraw button and clinical elements and hides the
    /// personal-use button.
    /// </summary>
    public void UpdateUsageTypeVisibility()
    {
        string storedUsageType = Preferences.Get("SelectedUsageType", string.Empty);

        _isPersonalUseSelected = storedUsageType == "Personlig brug";
        _isClinicalUseSelected = storedUsageType == "Klinisk brug";

        OnPropertyChanged(nameof(IsPersonalUseSelected));
        OnPropertyChanged(nameof(IsClinicalUseSelected));
        OnPropertyChanged(nameof(IsTokenScanNeeded));
        
        ShowWithdrawnConsentButton = Preferences.Default.Get("SelectedUsageType", "NA") == "Klinisk brug" && Preferences.Default.Get("AcceptedTerms", false);
        ShowClinicalElements = Preferences.Default.Get("SelectedUsageType", "NA") == "Klinisk brug";
        ShowPersonalUseButton = Preferences.Default.Get("SelectedUsageType", "NA") == "Personlig brug" && Preferences.Default.Get("AcceptedTerms", false);
        HasWithdrawnConsent = false;
    }

    public bool IsWithdrawConsentPopupVisible
    {
        get => _isWithdrawConsentPopupVisible;
        set => SetProperty(ref _isWithdrawConsentPopupVisible, value);
    }

    public bool IsWithdrawPersonalUsePopupVisible
    {
        get => _isWithdrawPersonalUsePopupVisible;
        set => SetProperty(ref _isWithdrawPersonalUsePopupVisible, value);
    }

    /// <summary>
    /// Any real change, to true or to false, hides all three consent controls; assigning the same
    /// value does nothing.
    /// </summary>
    public bool HasWithdrawnConsent
    {
        get => _hasWithdrawnConsent;
        set
        {
            if (_hasWithdrawnConsent != value)
            {
                _hasWithdrawnConsent = value;
                OnPropertyChanged(nameof(HasWithdrawnConsent));

                ShowWithdrawnConsentButton = false;
                ShowClinicalElements = false;
                ShowPersonalUseButton = false;
            }
        }
    }

    /// <summary>
    /// Applies the same visibility rules as UpdateUsageTypeVisibility but leaves the selection
    /// flags and HasWithdrawnConsent untouched.
    /// </summary>
    public void SetItemVisibility()
    {
        ShowWithdrawnConsentButton = Preferences.Default.Get("SelectedUsageType", "NA") == "Klinisk brug" && Preferences.Default.Get("AcceptedTerms", false);
        ShowClinicalElements = Preferences.Default.Get("SelectedUsageType", "NA") == "Klinisk brug";
        ShowPersonalUseButton = Preferences.Default.Get("SelectedUsageType", "NA") == "Personlig brug" && Preferences.Default.Get("AcceptedTerms", false);
    }

	/// <summary>
	/// With no stored key the app starts in dark mode; the true passed to Get is only a fallback.
	/// </summary>
	private void SetThemeToggle()
	{
		if (Preferences.Default.ContainsKey("DarkMode"))
        {
			IsDarkMode = Preferences.Default.Get("DarkMode", true);
        }
		else
		{
			IsDarkMode = true;
		}
	}

	/// <summary>
	/// Toolkit hook that runs after IsDarkMode changes: it stores the choice, sets UserAppTheme and
	/// lets the UI service apply its own theme. Outside the stored value, it does nothing when
	/// Application.Current is null.
	/// </summary>
	partial void OnIsDarkModeChanged(bool value)
    {
        Preferences.Default.Set("DarkMode", value);

        if (Application.Current != null)
        {
            Application.Current.UserAppTheme = value ? AppTheme.Dark : AppTheme.Light;
			_UIService?.ApplyTheme(value);
        }
    }

    partial void OnIsMaleSelectedChanged(bool value)
    {
        // Acts only on true, so unchecking a radio button never clears the chosen gender.
        if (value)
            SelectedGender = "Mand";
    }

    partial void OnIsFemaleSelectedChanged(bool value)
    {
        if (value)
            SelectedGender = "Kvinde";
    }

    partial void OnIsOtherSelectedChanged(bool value)
    {
        if (value)
            SelectedGender = "Andet";
    }

    /// <summary>
    /// Setting a radio flag to true calls back into its hook, which assigns the same gender again;
    /// the toolkit ignores an unchanged value, so the loop stops there. Step length is 0.79 for
    /// "Mand", 0.66 for "Kvinde" and 0.7 for anything else, including "Andet" or null.
    /// </summary>
    partial void OnSelectedGenderChanged(string value)
    {
        IsMaleSelected = (value == "Mand");
        IsFemaleSelected = (value == "Kvinde");
        IsOtherSelected = (value == "Andet");

        StepLength = (value == "Mand") ? 0.79 : (value == "Kvinde") ? 0.66 : 0.7;

        Preferences.Set("StepLength", StepLength);
    }


    // Commands
    [RelayCommand]
    public async void EditId()
    {
        // The popup's view model comes from the container, so it is null if that type is not
        // registered.
        EditIdViewModel viewModel = IPlatformApplication.Current?.Services.GetService<EditIdViewModel>();

        await Shell.Current.CurrentPage.ShowPopupAsync(new EditIdPopup("Alle felter skal være udfyldt", viewModel));
    }

    [RelayCommand]
    public async void ScanToken()
    {
        // Navigates by the page's type name as a Shell route, so that name must be registered as a
        // route.
        await Shell.Current.GoToAsync(nameof(QrScannerPage));

    }

	[RelayCommand]
    public async void TestSendToRedCap()
    { 
        // Runs the report on a thread-pool thread so the UI thread is not blocked while it is
        // written and sent.
        await Task.Run(() =>
        {
            return _reportservice.WriteAndSendReport();
        });
    }

    [RelayCommand]
    public void EnableWalkingIcon()
    {
        // Going through the property sends the visibility message; the setter already stores the
        // same key, so the Set below leaves Preferences as it was. The other Enable and Disable
        // commands follow this pattern.
        IsWalkingIconEnabled = true;
        Preferences.Set("IsWalkingIconEnabled", true);
    }

    [RelayCommand]
    public void DisableWalkingIcon()
    {
        IsWalkingIconEnabled = false;
        Preferences.Set("IsWalkingIconEnabled", false);
    }

    [RelayCommand]
    public void EnableActivityHistory()
    {
        IsActivityHistoryEnabled = true;
        Preferences.Set("IsActivityHistoryEnabled", true);
    }

    [RelayCommand]
    public void DisableActivityHistory()
    {
        IsActivityHistoryEnabled = false;
        Preferences.Set("IsActivityHistoryEnabled", false);
    }

    [RelayCommand]
    public void EnableCircle()
    {
        IsCircleEnabled = true;
        Preferences.Set("IsCircleEnabled", true);
    }

    [RelayCommand]
    public void DisableCircle()
    {
        IsCircleEnabled = false;
        Preferences.Set("IsCircleEnabled", false);
    }

    [RelayCommand]
    public void EnableProgress()
    {
        IsProgressEnabled = true;
        Preferences.Set("IsProgressEnabled", true);
    }

    [RelayCommand]
    public void DisableProgress()
    {
        IsProgressEnabled = false;
        Preferences.Set("IsProgressEnabled", false);
    }

    [RelayCommand]
    public void EnableDistance()
    {
        IsDistanceEnabled = true;
        Preferences.Set("IsDistanceEnabled", true);
    }

    [RelayCommand]
    public void DisableDistance()
    {
        IsDistanceEnabled = false;
        Preferences.Set("IsDistanceEnabled", false);
    }

    [RelayCommand]
    public void EnableDailyGoal()
    {
        IsDailyGoalEnabled = true;
        Preferences.Set("IsDailyGoalEnabled", true);
    }

    [RelayCommand]
    public void DisableDailyGoal()
    {
        // Through the setter's cascade this also turns Progress and Circle off.
        IsDailyGoalEnabled = false;
        Preferences.Set("IsDailyGoalEnabled", false);
    }

    [RelayCommand]
    public void EnableCalories()
    {
        IsCaloriesEnabled = true;
        Preferences.Set("IsCaloriesEnabled", true);
    }

    [RelayCommand]
    public void DisableCalories()
    {
        IsCaloriesEnabled = false;
        Preferences.Set("IsCaloriesEnabled", false);
    }

    [RelayCommand]
    public void CloseProfilePopup()
    {
        IsProfilePopupVisible = false;
    }

    [RelayCommand]
    public void OpenEditProfilePopup()
    {
        IsProfilePopupVisible = true;
    }

	[RelayCommand]
	public async Task SaveProfile()
	{
        // The first stage rejects blank fields. Only when all five are filled does the numeric
        // check below run.
        if (string.IsNullOrWhiteSpace(NewProfileName) || string.IsNullOrWhiteSpace(SelectedGender) ||
            string.IsNullOrWhiteSpace(NewProfileAge) || string.IsNullOrWhiteSpace(NewProfileHeight) || 
            string.IsNullOrWhiteSpace(NewProfileWeight))
        {
            await Shell.Current.CurrentPage.ShowPopupAsync(new ErrorProfilePopup("Alle felter skal være udfyldt"));
            return;
        }

        // Age and height must parse as int in the current culture. Weight goes through
        // IsValidWeight, which accepts both "72.5" and "72,5".
        if (!int.TryParse(NewProfileAge, out int age) || !int.TryParse(NewProfileHeight, out int height) || 
            !IsValidWeight(NewProfileWeight, out string weight))
        {
            await Shell.Current.CurrentPage.ShowPopupAsync(new ErrorProfilePopup("Alder, Højde og Vægt skal være numeriske værdier"));
            return;
        }
		// The database receives the original strings, not the parsed numbers.
		await _database.UpdateUserName(NewProfileName);
        await _database.UpdateUserGender(SelectedGender);
        await _database.UpdateUserAge(NewProfileAge);
        await _database.UpdateUserHeight(NewProfileHeight);
        await _database.UpdateUserWeight(NewProfileWeight);
        
        // Parses back the invariant-culture text that IsValidWeight produced, so an entry of
        // "72,5" is stored as 72.5.
        Preferences.Set("Weight", Double.Parse(weight, CultureInfo.InvariantCulture));
        await Shell.Current.CurrentPage.ShowPopupAsync(new SuccessProfilePopup("Profiloplysninger er nu blevet opdateret"));
        IsProfilePopupVisible = false;
	}
	
	[RelayCommand]
	public void CloseGoalPopup()
	{
		IsGoalPopupVisible = false;
	}

	[RelayCommand]
	public void OpenEditDailyGoalPopup()
	{
        IsGoalPopupVisible = true;
	}

	[RelayCommand]
	public async Task SaveStepGoal()
	{
        // Only a positive int passes, so "0", "-3", "abc" and the placeholder text all lead to the
        // error popup.
        if (int.TryParse(NewStepGoal, out int parsedGoal) && parsedGoal > 0)
        {
            // If no record exists for today, the comparison is skipped and the goal is always
            // saved.
            StepCount stepCount = await _database.GetStepCountByDate(DateTime.Now);

            if (stepCount != null && parsedGoal == stepCount.StepGoal)
                {
                    await Shell.Current.CurrentPage.ShowPopupAsync(new InfoDailyGoalPopup($"Daglig Målsætning er allerede sat til {parsedGoal}"));
                    // Keeps the goal popup open so another value can be entered.
                    IsGoalPopupVisible = true;
                    return;
                }
            await _database.UpdateStepGoal(parsedGoal);
            await Shell.Current.CurrentPage.ShowPopupAsync(new SuccessDailyGoalPopup("Daglig Målsætning er nu blevet opdateret"));

            IsGoalPopupVisible = false;
            
        }
        else
        {
            await Shell.Current.CurrentPage.ShowPopupAsync(new ErrorDailyGoalPopup("Indtast venligst et gyldigt numerisk mål mellem 1 og 5 cifre"));
            IsGoalPopupVisible = true;
        }
	}

	[RelayCommand]
    public void OpenWithdrawConsentPopup()
    {
        IsWithdrawConsentPopupVisible = true;
    }

    [RelayCommand]
    public void CloseWithdrawConsentPopup()
    {
        IsWithdrawConsentPopupVisible = false;
    }

    [RelayCommand]
    public void OpenWithdrawPersonalUsePopup()
    {
        IsWithdrawPersonalUsePopupVisible = true;
    }


    [RelayCommand]
    public void CloseWithdrawPersonalUsePopup()
    {
        IsWithdrawPersonalUsePopupVisible = false;
    }

	[RelayCommand]
    public async Task ConfirmWithdrawConsent()
    {
        // Clearing removes every stored key, including the theme, usage type, accepted-terms flag
        // and display switches, before the local database is emptied.
        Preferences.Default.Clear();
        await _database.DeleteAllLocalData();

        string message = "Dit samtykke er blevet tilbagekaldt, og alle data er blevet slettet. Du kan nu sikkert lukke appen. For at benytte appen igen vil du blive bedt om at give samtykke – dette gør du på siden 'Hjem'";

        ConfirmWithdrawnPopup confirmWithdrawnPopup = new ConfirmWithdrawnPopup(message);

        // The await finishes only when the confirmation popup is closed, so the controls are
        // hidden and background work stops after the user dismisses it.
        await Shell.Current.CurrentPage.ShowPopupAsync(confirmWithdrawnPopup);

        IsWithdrawConsentPopupVisible = false;
        // Changing this flag hides the withdraw, clinical and personal-use controls.
        HasWithdrawnConsent = true;

		_serviceProvider?.GetService<IBackgroundWork>()?.StopWork();
	}
    
    [RelayCommand]
    public async Task ConfirmWithdrawPersonalUse()
    {
        Preferences.Default.Clear();
        await _database.DeleteAllLocalData();

        string message = $"Du har fortrudt valget af Personlig brug, og alle data er blevet slettet. Du kan nu lukke appen. For at benytte appen igen vil du blive bedt om at give samtykke – dette gør du på siden 'Hjem'";

        ConfirmWithdrawnPersonalUsePopup confirmWithdrawnPopup = new ConfirmWithdrawnPersonalUsePopup(message);

        await Shell.Current.CurrentPage.ShowPopupAsync(confirmWithdrawnPopup);

        // Raises IsTokenScanNeeded as well; because Preferences were just cleared, that getter now
        // returns true.
        IsPersonalUseSelected = false;
        IsWithdrawPersonalUsePopupVisible = false;
        HasWithdrawnConsent = true;

		_serviceProvider?.GetService<IBackgroundWork>()?.StopWork();
    }

    private void CloseApp()
    {
        // Ends the current process through the Android API, so this only builds for the Android
        // target.
        Android.OS.Process.KillProcess(Android.OS.Process.MyPid());   
    }

    /// <summary>
    /// Returns true with the weight rewritten as invariant-culture text, or false with null. A
    /// value such as "1.234,5" fails under both cultures, because neither allows the group
    /// separator.
    /// </summary>
    private bool IsValidWeight(string input, out string weight)
    {
        // AllowDecimalPoint alone rejects signs, thousands separators and surrounding whitespace.
        // The invariant culture is tried first, so "72.5" parses there as 72.5, then the Danish
        // one, so "72,5" does too.
        if (decimal.TryParse(input, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal parsedWeight) ||
            decimal.TryParse(input, NumberStyles.AllowDecimalPoint, CultureInfo.GetCultureInfo("da-DK"), out parsedWeight))
        {
            // Normalising to the invariant culture lets SaveProfile read the value back with a
            // single culture; a trailing zero survives, so "72,50" becomes "72.50".
            weight = parsedWeight.ToString(CultureInfo.InvariantCulture);
            return true;
        }
       
        weight = null;
        return false;
    }
}
