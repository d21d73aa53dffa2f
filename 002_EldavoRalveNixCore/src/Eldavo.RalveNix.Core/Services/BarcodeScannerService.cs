/*
 * Customizes a popup barcode scanner page. Its overlay shows the top and bottom text, plus a flash
 * button when the device has a torch, and the overlay's child at index 3 becomes a tap target that
 * closes the popup. The tap handler is attached in OnAppearing and detached in OnDisappearing.
 * Both steps do nothing until GetScannerOverlay has created the recognizer. Scanning is limited to
 * CODE_128 and ITF.
 */
using BarcodeScanner;
using Rg.Plugins.Popup.Contracts;
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace Eldavo.RalveNix.Core.Services
{
    public class BarcodeScannerService : PopupBarcodeScannerService
    {
        /// <summary>
        /// Created in GetScannerOverlay and stays null before that, which is why the appearing and
        /// disappearing handlers check it.
        /// </summary>
        private TapGestureRecognizer _tapGestureRecognizer;

        public BarcodeScannerService(IPopupNavigation poupNavigation) : base(poupNavigation)
        {
        }

        protected override string TopText()
        {
            return "X";
        }

        protected override string BottomText()
        {
            return "Escaneie o código de barras do produto";
        }

        protected override Thickness GetDefaultPadding()
        {
            return new Thickness(0, 0, 0, 0);
        }

        protected override View GetScannerOverlay()
        {
            var overlay = new ZXingDefaultOverlay
            {
                TopText = TopText(),
                BottomText = BottomText(),
                ShowFlashButton = ScannerView.HasTorch,
                AutomationId = "zxingDefaultOverlay"
            };
            _tapGestureRecognizer = new TapGestureRecognizer();
            // The index follows the default overlay's child order. The cast to Label below throws
            // if that child is some other view type.
            var closeButton = overlay.Children[3];
            closeButton.GestureRecognizers.Add(_tapGestureRecognizer);
            closeButton.VerticalOptions = LayoutOptions.Start;
            closeButton.HorizontalOptions = LayoutOptions.End;
            ((Label)(object)closeButton).FontSize = 24;
            closeButton.Margin = 16;
            closeButton.WidthRequest = 30;
            closeButton.HeightRequest = 30;

            return overlay;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribing here and unsubscribing in OnDisappearing keeps a single handler attached
            // while the page is visible.
            if (_tapGestureRecognizer != null)
            {
                _tapGestureRecognizer.Tapped += PopNavigation;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (_tapGestureRecognizer != null)
            {
                _tapGestureRecognizer.Tapped -= PopNavigation;
            }
        }

        private async void PopNavigation(object sender, System.EventArgs e)
        {
            // Reports a null scan result to the scanner view before the popup is removed.
            this.ScannerView.RaiseScanResult(null);
            await this.PopupNavigation.PopAsync();
        }

        protected override MobileBarcodeScanningOptions GetScanningOptions()
        {
            var options = base.GetScanningOptions();
            // Replaces whatever formats the base options held, so only these two symbologies are
            // decoded.
            options.PossibleFormats = new List<BarcodeFormat> { ZXing.BarcodeFormat.CODE_128, ZXing.BarcodeFormat.ITF };

            return options;
        }
    }
}
