/*
 * Draws a list of signatures into one transparent PNG image, stacked vertically, for an image
 * binding. Every signature gets a block of the same size. The block is as wide as the widest
 * signature and as tall as the tallest, plus a text strip that shows its status and date. Each
 * stroke string is parsed into points, scaled to fit the block and joined with line segments. The
 * bitmap is then encoded as PNG and loaded into a BitmapImage. Any value that is not a non-empty
 * List<Signature> yields null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;

using System.Windows.Data;
using Protocol.Data;
using System.Linq;

namespace ViewModels.Convertors
{
    /// This is used as a converter for image source merging signatures.
    public class SignatureListToImageSourceConvertor : IValueConverter
    {
        private const int PADDING = 3;
        private const int VERTICAL_SPACING = 20;
        private const int TEXT_HEIGHT = 30;
        private const int TEXT_PADDING = 5;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is List<Signature> signatures && signatures.Count > 0)
            {
                double maxHeight = 0;
                double maxWidth = 0;
                foreach (var signature in signatures)
                {
                    maxHeight = Math.Max(signature.Height, maxHeight);
                    maxWidth = Math.Max(signature.Width, maxWidth);
                }

                // Example: heights 100 and 80 give a block height of 100 + 30 + 5 + 20 = 155, so
                // two signatures give an image 310 + 6 = 316 pixels tall.
                var signaturableHeight = (int)maxHeight + TEXT_HEIGHT + TEXT_PADDING + VERTICAL_SPACING;
                var signaturableWidth = (int)maxWidth;
                var heightOfImage = signaturableHeight * signatures.Count;
                // PADDING is added on both sides of each dimension, so widths of 300 and 200 give
                // a bitmap 306 pixels wide.
                var bitmap = new Bitmap(signaturableWidth + (PADDING * 2), heightOfImage + (PADDING * 2), PixelFormat.Format32bppArgb);

                using (var graphics = Graphics.FromImage(bitmap))
                {
                    // Alpha 0 makes the background fully transparent; the red channel has no
                    // visible effect.
                    graphics.Clear(Color.FromArgb(0, Color.Red));
                    var pen = new Pen(Color.Black, 2);
                    var font = new Font("Segoe UI", 10);
                    int index = 0;
                    // indexCopy counts down from the last item while index counts up, so the last
                    // signature in the list lands in the topmost block.
                    for (int indexCopy = signatures.Count; --indexCopy >= 0; ++index)
                    {
                        var signature = signatures[indexCopy];
                        // Get the top of the signature block.
                        var topOfSignature = (signaturableHeight * index) + PADDING;

                        // Clip the bitmap to only the sublock we want to draw in, so nothing extends outside the given block.
                        graphics.Clip = new Region(new Rectangle(PADDING, topOfSignature, signaturableWidth, signaturableHeight));
                        // An UNSET Status1 is left out, so the label then starts with Status alone.
                        string status1 = signature.Status1 == STATUS1.UNSET ? "" : $"{signature.Status1.AsString()}, ";
                        status1 += signature.Status.AsString();
                        // string.Format here uses the current thread culture for the general
                        // date/time pattern, not the culture passed to Convert.
                        string signatureData = $"{status1}  {string.Format("{0:g}", signature.Date)}";

                        // The label is drawn at x = 0 rather than at PADDING; the clip region
                        // still limits it to this block.
                        graphics.DrawString(signatureData, font, Brushes.Black, 0, topOfSignature);

                        // Each comma-separated entry is expected to be "flag:X:Y".
                        string[] points = signature.Points.Split(',');


                        // Entries that do not have exactly three colon-separated parts are
                        // dropped. A non-numeric X or Y makes int.Parse throw. A flag of "1" means
                        // the point is joined to the one before it.
                        List<(bool joinsPrevious, int X, int Y)> scaledPoints = points
                            .Select(P => P.Split(':'))
                            .Where(PointParts => PointParts.Length == 3)
                            .Select(PointParts => new { PointParts, X = int.Parse(PointParts[1]) })
                            .Select(a => new { Parsed = a, Y = int.Parse(a.PointParts[2]) })
                            .Select(a => (joinsPrevious: a.Parsed.PointParts[0] == "1", a.Parsed.X, a.Y))
                            .ToList();

                        int lowestYValue = int.MaxValue;

                        // Add TEXT_HEIGHT to the top so the text has its own area to itself.
                        foreach (var point in scaledPoints)
                        {
                            var tY = (int)point.Y;
                            lowestYValue = Math.Min(lowestYValue, tY);
                        }

                        // Shifts the origin so that the smallest raw Y sits just below the
                        // 55-pixel text area of the block.
                        topOfSignature += (TEXT_HEIGHT + TEXT_PADDING + VERTICAL_SPACING) - lowestYValue;

                        // Calculate the scale need to ensure the signature can fit within an signaturable area.
                        var scaleX = maxWidth / signature.Width;
                        var scaleY = maxHeight / signature.Height;

                        // The smaller ratio keeps the aspect ratio and fits both dimensions.
                        // Example: a 200x80 signature beside a 300x100 maximum gives min(1.5,
                        // 1.25) = 1.25.
                        var usableScale = Math.Min(scaleX, scaleY);
                        // The start point is used only when the first parsed point has its join
                        // flag set.
                        Point lastPoint = new Point(PADDING, topOfSignature);
                        foreach (var point in scaledPoints)
                        {
                            var tX = (int)point.X;
                            var tY = (int)point.Y;
                            var newPoint = new Point
                            {
                                X = (int)(tX * usableScale) + PADDING, // calculate the scale
                                Y = (int)(tY * usableScale) + topOfSignature // add the top of the block img
                            };

                            // Points whose flag is not set only move the pen, which starts a new
                            // stroke.
                            if (point.joinsPrevious)
                                graphics.DrawLine(pen, lastPoint, newPoint);

                            lastPoint = newPoint;
                        }
                    }
                }

                using (var memory = new MemoryStream())
                {
                    bitmap.Save(memory, ImageFormat.Png);
                    memory.Position = 0;

                    var bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = memory;
                    // OnLoad reads the whole stream during EndInit, so the image stays valid after
                    // the MemoryStream is disposed.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                    return bitmapImage;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}
