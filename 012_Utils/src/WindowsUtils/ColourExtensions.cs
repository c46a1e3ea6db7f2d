/*
 * Lightens a WPF colour: MakeColorLighter converts its RGB channels to hue, saturation and
 * brightness, moves brightness towards 1 and saturation towards 0 by the factor, then converts
 * back with the original alpha.
 */
using System;
using System.Linq;
using System.Windows.Media;

namespace WindowsUtils
{
	public static class ColourExtensions
	{
		private static void ColorToHsb(Color color, out float hue, out float saturation, out float brightness)
		{
			float r = (float)(color.R / 255.0f);
			float g = (float)(color.G / 255.0f);
			float b = (float)(color.B / 255.0f);

			float max = Math.Max(r, Math.Max(g, b));
			float min = Math.Min(r, Math.Min(g, b));

			float delta = max - min;

			brightness = max;
			// For black, max is 0, so saturation is set to 0 instead of dividing by zero.
			saturation = (max == 0) ? 0 : (delta / max);

			if (delta == 0)
				hue = 0;
			else if (max == r)
				hue = ((g - b) / delta) % 6;
			else if (max == g)
				hue = ((b - r) / delta) + 2;
			else
				hue = ((r - g) / delta) + 4;

			// Sector values become degrees; a negative result is shifted into 0 to 360, e.g.
			// magenta's sector -1 gives -60 and then 300.
			hue *= 60;
			if (hue < 0)
				hue += 360;
		}

		private static Color HsbToColor(float hue, float saturation, float brightness, byte alpha)
		{
			float c = brightness * saturation;
			float x = c * (1 - Math.Abs(hue / 60 % 2 - 1));
			float m = brightness - c;

			float r, g, b;

			switch (hue)
			{
				// Catches negative hues and also NaN, since NaN fails every comparison.
				case float h when !(h >= 0):
					(r, g, b) = (c, 0, x);
					break;
				case float h when h >= 0 && h < 60:
					(r, g, b) = (c, x, 0);
					break;
				case float h when h < 120:
					(r, g, b) = ( x, c, 0);
					break;
				case float h when h < 180: 
					(r, g, b) = (0, c, x);
					break;
				case float h when h < 240: 
					(r, g, b) = (0, x, c);
					break;
				case float h when h < 300: 
					(r, g, b) = (x, 0, c);
					break;
				default: 
					(r, g, b) = (c, 0, x);
					break;
			}

			// Math.Round rounds halves to even: pure red lightened by 0.5 gives c 0.5 and m 0.5,
			// so green is 127.5, which becomes 128, giving 255,128,128.
			var br = ClampByte(Math.Round((r + m) * 255));
			var bg = ClampByte(Math.Round((g + m) * 255));
			var bb = ClampByte(Math.Round((b + m) * 255));

			return Color.FromArgb(alpha, br, bg, bb);
		}

		static byte ClampByte(double value) =>
			value < 0.0 ? (byte)0 :
			(value > 255.0 ? (byte)255 :
			(byte)value
		);

		/// <summary>
		/// Hellt eine Farbe um den angegebenen Faktor auf.
		/// </summary>
		/// <param name="color">Die Ausgangsfarbe.</param>
		/// <param name="factor">Der Faktor der Aufhellung.</param>
		public static Color MakeColorLighter(this Color color, float factor)
		{
			ColorToHsb(color, out float hue, out float saturation, out float brightness);
			// A factor of 0 leaves the colour unchanged; a factor of 1 gives brightness 1 and
			// saturation 0, which is white.
			brightness = brightness + (1 - brightness) * factor;
			saturation = saturation - saturation * factor;
			return HsbToColor(hue, saturation, brightness, color.A);
		}
	}
}
