/*
 * Converts between packed 0xAARRGGBB integers and WPF colours or solid brushes; each direction
 * shifts and masks one byte per channel, so ToArgb undoes ArgbToColor.
 */
using System.Windows.Media;

namespace EvveRen.Utils.Colours;

public static class Colours {
	/// <summary>
	/// Example: 0x80FF0000 gives A 128, R 255, G 0 and B 0.
	/// </summary>
	public static Color ArgbToColor(this uint argb) => new Color { B = (byte)((argb & 255) >> 0), G = (byte)((argb >> 8) & 255), R = (byte)((argb >> 16) & 255), A = (byte)((argb >> 24) & 255),};

	public static Color ArgbToColor(this int argb) => ArgbToColor((uint)argb);

	public static SolidColorBrush ArgbToSolidColorBrush(this uint argb) => new SolidColorBrush(argb.ArgbToColor());

	public static SolidColorBrush ArgbToSolidColorBrush(this int argb) => new SolidColorBrush(argb.ArgbToColor());

	public static uint ToArgb(this Color c) => (uint)((c.A << 24) | (c.R << 16) | (c.G << 8) | (c.B << 0));

	public static uint ToArgb(this SolidColorBrush s) => s.Color.ToArgb();
}
