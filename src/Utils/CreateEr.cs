/*
 * Renders text as a QR code PNG and returns it wrapped in a frozen WPF BitmapImage.
 */
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QRCoder;

namespace soldavik.Utils
{
    public class CreateEr
    {
        /// <summary>
        /// 生成二维码图片
        /// </summary>
        public static ImageSource Create(string text)
        {
            // ECC level Q can recover about a quarter of damaged codewords; GetGraphic(10) draws
            // each module 10 pixels wide.
            using (var generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q))
            {
                byte[] png = new PngByteQRCode(data).GetGraphic(10);
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the stream during EndInit, so the image no longer needs the
                // stream, and Freeze lets other threads use the image.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(png);
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
