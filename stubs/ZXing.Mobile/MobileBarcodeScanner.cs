// Stand-in for ZXing.Net.Mobile's camera scanner (ZXing.Mobile.MobileBarcodeScanner, ZXing.Result): a scan reads
// the text the host holds in front of the camera.
using System.Threading.Tasks;

namespace ZXing
{
    public class Result
    {
        public Result(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        // The code's text in front of the camera; null when nothing is there. Set by the host; a scan leaves it.
        public static string InFrontOfCamera { get; set; }

        public bool UseCustomOverlay { get; set; }

        public Task<Result> Scan()
        {
            var text = InFrontOfCamera;
            return Task.FromResult(text == null ? null : new Result(text));
        }
    }
}
