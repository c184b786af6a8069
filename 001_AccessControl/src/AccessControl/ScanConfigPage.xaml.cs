/*
 * Shows a barcode scanner that reads QR, PDF417 and one-dimensional codes, stores the first
 * decoded text in a shared session field, then closes the page.
 */
using System.Collections.Generic;
using AccessControl.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;

namespace AccessControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanConfigPage : ContentPage
    {
        public ScanConfigPage()
        {
            InitializeComponent();
            zxing.Options = new MobileBarcodeScanningOptions()
            {
                PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE, BarcodeFormat.PDF_417, BarcodeFormat.All_1D },
            };
        }

        private void ZXingScannerView_OnOnScanResult(Result result)
        {
            // Stop analysis and the camera first, so later frames raise no second result while the
            // page closes.
            zxing.IsAnalyzing = false;
            zxing.IsScanning = false;

            SessionHelper.SCAN_DATA = result.Text;

            // The scan callback may run off the UI thread, and navigation has to run on the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PopAsync();
            });
        }
    }
}
