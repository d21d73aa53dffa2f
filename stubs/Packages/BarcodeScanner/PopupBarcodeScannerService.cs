// Stand-in for the BarcodeScanner package (a small ZXing + Rg.Plugins.Popup wrapper, not served here): a popup page
// with the scanner view and its overlay; ReadBarcodeAsync shows it, takes one reading and closes it.
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace BarcodeScanner
{
    public interface IBarcodeScannerService
    {
        Task<string> ReadBarcodeAsync();
    }

    public class PopupBarcodeScannerService : PopupPage, IBarcodeScannerService
    {
        public PopupBarcodeScannerService(IPopupNavigation popupNavigation) => PopupNavigation = popupNavigation;

        protected IPopupNavigation PopupNavigation { get; }
        protected ZXingScannerView ScannerView { get; private set; }

        protected virtual string TopText() => "";
        protected virtual string BottomText() => "";
        protected virtual Thickness GetDefaultPadding() => new Thickness(20);
        protected virtual MobileBarcodeScanningOptions GetScanningOptions() => new MobileBarcodeScanningOptions();
        protected virtual View GetScannerOverlay() => new ZXingDefaultOverlay { TopText = TopText(), BottomText = BottomText() };

        public async Task<string> ReadBarcodeAsync()
        {
            ScannerView = new ZXingScannerView { Options = GetScanningOptions() };
            Padding = GetDefaultPadding();
            Content = new Grid { Children = { ScannerView, GetScannerOverlay() } };
            var read = new TaskCompletionSource<string>();
            ScannerView.OnScanResult += result => read.TrySetResult(result?.Text);

            await PopupNavigation.PushAsync(this);
            ScannerView.Scan();
            var code = await read.Task;
            if (PopupNavigation.PopupStack.Contains(this))
                await PopupNavigation.RemovePageAsync(this);
            return code;
        }
    }
}
