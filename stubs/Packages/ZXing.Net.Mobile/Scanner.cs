// Stand-in for ZXing.Net.Mobile and ZXing.Net.Mobile.Forms (not served here): the scanner view has no camera; when
// it scans, the code "seen" comes from CodeSource (by default a line typed on the console after "[leitor] código:").
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        // Where the camera's reading comes from; a test or host may replace it. Empty or null: nothing was read.
        public static Func<string> CodeSource { get; set; } = () =>
        {
            Console.Write("[leitor] código: ");
            return Console.ReadLine();
        };

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();
        public bool HasTorch => false;

        public event Action<Result> OnScanResult;

        public void RaiseScanResult(Result result) => OnScanResult?.Invoke(result);

        // One reading: the code goes out as a result in the first format the options accept.
        public void Scan()
        {
            var code = CodeSource();
            var format = Options.PossibleFormats.Count > 0 ? Options.PossibleFormats[0] : BarcodeFormat.CODE_128;
            RaiseScanResult(string.IsNullOrEmpty(code) ? null : new Result(code.Trim(), null, null, format));
        }
    }

    // The overlay over the camera: two shades, the bottom text, the top text and the torch button (Children[0..4]).
    public class ZXingDefaultOverlay : Grid
    {
        readonly Label top = new Label(), bottom = new Label();
        readonly Button torch = new Button { Text = "Lanterna", IsVisible = false };

        public ZXingDefaultOverlay()
        {
            Children.Add(new BoxView());
            Children.Add(new BoxView());
            Children.Add(bottom);
            Children.Add(top);
            Children.Add(torch);
        }

        public string TopText { get => top.Text; set => top.Text = value; }
        public string BottomText { get => bottom.Text; set => bottom.Text = value; }
        public bool ShowFlashButton { get => torch.IsVisible; set => torch.IsVisible = value; }
    }
}
