// Stand-in for the ZXing.Net.Mobile.Forms package, which the registry does not serve. There is no
// camera here: Scan hands the view a decoded text and it raises OnScanResult as the camera would.
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; }

        public bool IsAnalyzing { get; set; }

        public bool IsScanning { get; set; }

        public void Scan(string text)
        {
            if (IsScanning && IsAnalyzing)
                OnScanResult?.Invoke(new Result(text, null, null, BarcodeFormat.PDF_417));
        }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }
}
