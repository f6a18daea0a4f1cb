// Stand-in for the camera scanner view of ZXing.Net.Mobile.Forms. The phone stand-in hands what
// the camera reads to the shown scanner view through RaiseScanResult; ZXing.Result and
// BarcodeFormat come from the served ZXing.Net.
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
        public bool? TryHarder { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public event ScanResultDelegate OnScanResult;

        public ZXing.Mobile.MobileBarcodeScanningOptions Options { get; set; }
        public bool IsScanning { get; set; }
        public bool IsAnalyzing { get; set; }

        /// <summary>
        /// The camera read text: a result is raised only while scanning and analyzing, and only in
        /// one of the wanted formats.
        /// </summary>
        public void RaiseScanResult(string text)
        {
            var format = BarcodeFormat.QR_CODE;
            if (!IsScanning || !IsAnalyzing || (Options?.PossibleFormats != null && !Options.PossibleFormats.Contains(format)))
                return;
            OnScanResult?.Invoke(new Result(text, null, null, format));
        }
    }
}
