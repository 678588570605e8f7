// Stand-in for the ZXing.Net.Maui package, which the package registry does not serve.
// Only what the app calls: the builder hook (MauiProgram) and the camera barcode view with its
// options and detection event (Views/Auth/MobileQrScanPage). The camera is a device: there is none
// here, so the view never detects anything and BarcodesDetected never fires.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace ZXing.Net.Maui
{
    [Flags]
    public enum BarcodeFormat { None = 0, QrCode = 1 }

    public sealed class BarcodeReaderOptions
    {
        public BarcodeFormat Formats { get; set; }
        public bool AutoRotate { get; set; }
        public bool Multiple { get; set; }
        public bool TryHarder { get; set; }
    }

    public sealed class BarcodeResult(string value)
    {
        public string Value { get; } = value;
    }

    public sealed class BarcodeDetectionEventArgs(BarcodeResult[] results) : EventArgs
    {
        public BarcodeResult[] Results { get; } = results;
    }
}

namespace ZXing.Net.Maui.Controls
{
    public static class CameraViewExtensions
    {
        /// <summary>Nothing to register without a camera; returns the builder.</summary>
        public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
    }

    /// <summary>An empty view: no camera, so no frames are read and no barcodes are reported.</summary>
    public sealed class CameraBarcodeReaderView : View
    {
        public bool IsDetecting { get; set; }
        public BarcodeReaderOptions Options { get; set; } = new();
        public event EventHandler<BarcodeDetectionEventArgs> BarcodesDetected { add { } remove { } }
    }
}
