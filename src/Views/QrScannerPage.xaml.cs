using BeSafePlus.Clients;
using BeSafePlus.Database;
using CommunityToolkit.Maui.Views;
using System;

namespace BeSafePlus.Views;

using ZXing.Net.Maui;

public partial class QrScannerPage : ContentPage
{
    private readonly ILocalDatabase _localDatabase;
    private readonly IRedCapClient _redcapClient;

    public QrScannerPage(ILocalDatabase localDatabase, IRedCapClient redCapClient)
    {
        InitializeComponent();

        // 1) Inject dependencies
        _localDatabase = localDatabase;
        _redcapClient = redCapClient;

        // 2) Configure the barcode reader to detect QR codes
        cameraView.Options = new BarcodeReaderOptions
        {
            Formats = BarcodeFormat.QrCode,
            AutoRotate = true,
            Multiple = false,
            TryHarder = true,
            TryInverted = true
        };
    }

    /// <summary>
    /// When the camera detects one or more barcodes, handle them here.
    /// </summary>
    private async void CameraBarcodeReaderView_BarcodesDetected(object sender, BarcodeDetectionEventArgs e)
    {
        // Only the first result is used; the reader is configured with Multiple = false, so at
        // most one code is expected per detection.
        var firstResult = e.Results.FirstOrDefault();
        var scannedToken = firstResult?.Value;

        // Empty or unreadable detections are ignored and scanning stays on.
        if (!string.IsNullOrEmpty(scannedToken))
        {
            // 1) Stop scanning while we handle the popup logic.
            cameraView.IsDetecting = false;

            // 2) Validate the format. 
            if (TokenValidFormat(scannedToken))
            {
                // 2A) It matches the expected pattern → save & show success popup

                // Save token 
                await _localDatabase.SaveRedCapToken(scannedToken);


                // Call a dummy RedCap lambda for test, to see if notification works.
                await _redcapClient.PerformTestReport();


                // Pop up menu for succes. 
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    var successPopup = new SuccessQrCodePopup();
                    await this.ShowPopupAsync(successPopup);
                });

                // Runs only after the success popup has been closed, so the test flag is cleared
                // after the user has seen the result.
                _redcapClient.ResetTestFlag();
            }
            else
            {
                // 2B) Format is wrong → ask user whether to Retry or Skip.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // Stays null if the popup closes without raising PopupResult, which is treated
                    // the same as not retrying.
                    bool? retry = null; // Nullable bool to capture their choice

                    var errorPopup = new ErrorQrCodePopup(scannedToken);

                    // We'll capture the results as soon as it pops.
                    errorPopup.PopupResult += (s, shouldRetry) =>
                    {
                        retry = shouldRetry;
                    };

                    // Show the popup
                    await this.ShowPopupAsync(errorPopup);

                    // If user chose "Retry," re-enable scanning
                    if (retry == true)
                    {
                        // Detection stays off after a success or a skip, so the same code is not
                        // processed twice.
                        cameraView.IsDetecting = true;
                    }
                });
            }
        }
    }

    /// <summary>
    /// Validates a scanned QR token:
    /// - Must be exactly 32 characters before a "::"
    /// - All those 32 characters must be letters or digits
    /// </summary>
    private bool TokenValidFormat(string fullToken)
    {
        // Split returns the whole string when "::" is absent, so a bare 32-character code with no
        // metadata also passes.
        String tokenBeforeMeta = fullToken.Split("::")[0];

        // Must be exactly 32 characters
        if (tokenBeforeMeta.Length == 32)
        {
            // Check each character is a letter or digit 
            return tokenBeforeMeta.All(char.IsLetterOrDigit);
        }

        return false;
    }

    /// <summary>
    /// Switches between the front and back camera.
    /// </summary>
    private void SwitchCameraButton_Clicked(object sender, EventArgs e)
    {
        // Toggles only between Rear and Front; any other location switches to Rear.
        cameraView.CameraLocation =
            cameraView.CameraLocation == CameraLocation.Rear
                ? CameraLocation.Front
                : CameraLocation.Rear;
    }

    /// <summary>
    /// Turn the torch (flash) on/off.
    /// </summary>
    private void TorchButton_Clicked(object sender, EventArgs e)
    {
        cameraView.IsTorchOn = !cameraView.IsTorchOn;
    }
}
