/*
 * Holds a colour as hue, saturation and lightness, each meant to lie in [0,1], and converts
 * implicitly both ways with System.Drawing.Color through the constructor and the Color operator.
 * Alpha is not kept: the constructor ignores it, and the conversion back yields an opaque colour.
 * Luminance is a separate static weighting of a Color's channels.
 */
namespace App.Core
{
	using System;
	using System.Drawing;

	internal struct HslColor
	{
		private double hue;
		private double saturation;
		private double lightness;

		public double Hue
		{
			get
			{
				return hue;
			}
			set
			{
				hue = value;
			}
		}

		public double Saturation
		{
			get
			{
				return saturation;
			}
			set
			{
				saturation = value;
			}
		}

		public double Lightness
		{
			get
			{
				return lightness;
			}
			set
			{
				lightness = value;
			}
		}

		public static implicit operator Color (HslColor c)
		{
			// Components are clamped, not wrapped, so a hue of 1.2 becomes 1 and -0.1 becomes 0.
			if (c.Lightness > 1) c.Lightness = 1;
			if (c.Lightness < 0) c.Lightness = 0;

			if (c.Hue > 1) c.Hue = 1;
			if (c.Hue < 0) c.Hue = 0;

			if (c.Saturation > 1) c.Saturation = 1;
			if (c.Saturation < 0) c.Saturation = 0;

			// h, s, l [0,1] to r,g,b[0,255]
			double r = 0;
			double g = 0;
			double b = 0;
			if (c.Lightness == 0)
			{
				return Color.Black;
			}
			if (c.Saturation == 0)
			{
				// greyscale
				var v = c.Lightness;
				b = v;
				g = v;
				r = v;
			}
			else
			{
				// q and p bound every channel value; for example L=0.25, S=1 gives q=0.5, p=0,
				// while L=0.75, S=1 gives q=1, p=0.5.
				var q = c.Lightness <= 0.5 ? c.Lightness * (1.0 + c.Saturation) : c.Lightness + c.Saturation - (c.Lightness * c.Saturation);
				var p = 2.0 * c.Lightness - q;
				// Red and blue read the hue shifted a third either way, and the loop wraps each
				// shifted value back into [0,1].
				var v = new double[] { c.Hue + (1.0 / 3.0), c.Hue, c.Hue - (1.0 / 3.0) };
				double[] vc = new double[3];
				for (var i = 0; i < 3; i++)
				{
					if (v[i] < 0)
						v[i] += 1.0;
					if (v[i] > 1)
						v[i] -= 1.0;

					if ((6 * v[i]) < 1)
					{
						vc[i] = p + ((q - p) * 6.0 * v[i]);
					}
					else if ((2.0 * v[i]) < 1)
					{
						vc[i] = q;
					}
					else if ((3.0 * v[i]) < 2.0)
					{
						vc[i] = p + ((q - p) * ((2.0 / 3.0) - v[i]) * 6.0);
					}
					else
					{
						vc[i] = p;
					}
				}
				r = vc[0];
				g = vc[1];
				b = vc[2];
			}
			// Scaling truncates, so a channel of 0.999 gives 254 and only exactly 1 gives 255.
			return Color.FromArgb((int)(255 * r), (int)(255 * g), (int)(255 * b));
		}

		public static implicit operator HslColor (Color c)
		{
			return new HslColor (c);
		}

		public static double Luminance(Color c)
		{
			double r = c.R / 255.0;
			double g = c.G / 255.0;
			double b = c.B / 255.0;
			// The weights sum to 1, so white gives 1 and black gives 0.
			return Math.Sqrt (r * 0.241 + g * 0.691 + b * 0.068);
		} 

		public HslColor (Color c)
		{
			double r = ((double)c.R) / 255.0;
			double g = ((double)c.G) / 255.0;
			double b = ((double)c.B) / 255.0;
			// Zeroes every field, so black and grey inputs keep Hue and Saturation at 0 after the
			// early returns below.
			this = default (HslColor);

			double max, min;
			double del_R, del_G, del_B;

			max = Math.Max (r, g);
			max = Math.Max (max, b);

			min = Math.Min (r, g);
			min = Math.Min (min, b);

			this.Lightness = (min + max) / 2;

			if (this.Lightness <= 0)
				return;

			var del = max - min;

			this.Saturation = del;

			if (this.Saturation > 0)
			{
				this.Saturation /= (this.Lightness <= 0.5) ? (max + min) : 2 - max - min;
			}
			else
				return;
			del_R = (max - r) / del;
			del_G = (max - g) / del;
			del_B = (max - b) / del;

			// Pure red (1,0,0) gives L=0.5, S=1 and del_B=1, so Hue = (5+1)/6 = 1 rather than 0.
			if (r == max)
			{
				this.Hue = (g == min) ? 5 + del_B : 1 - del_G;
			}
			else if (g == max)
			{
				this.Hue = (b == min) ? 1 + del_R : 3 - del_B;
			}
			else
			{
				this.Hue = (r == min) ? 3 + del_G : 5 - del_R;
			}
			this.Hue /= 6.0;
		}

		public override string ToString ()
		{
			return string.Format ("[HslColor: H={0}, S={1}, L={2}]", this.Hue, this.Saturation, this.Lightness);
		}
	}
}
