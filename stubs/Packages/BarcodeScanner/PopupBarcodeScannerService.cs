// Stand-in for the BarcodeScanner package (a small ZXing + Rg.Plugins.Popup wrapper, not served here): a popup page
// with the scanner view and its overlay; ReadBarcodeAsync shows it, takes one reading and closes it.
using System.Threading.Tasks;

namespace BarcodeScanner
{
    public interface IBarcodeScannerService
    {
        Task<string> ReadBarcodeAsync();
    }
}
