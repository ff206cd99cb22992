using System;
using System.Drawing;
using JalveVex.Framework.Drawing;

namespace JalveVex.Framework.Utilities
{
	public class GraphicsUtilites
	{
		private static Graphics measureGraphics;

		/// <summary>
		/// The point of the ellipse with the given centre and radii that lies in the direction of
		/// the angle (degrees, clockwise from 3 o'clock), as GDI+ arcs take it.
		/// </summary>
		public static Vector GetEllipsePoint(Vector center, Vector radii, double angle)
		{
			double a = angle * Math.PI / 180;
			double cos = Math.Cos(a);
			double sin = Math.Sin(a);
			double rx = radii.X * sin;
			double ry = radii.Y * cos;
			double r = (rx == 0 && ry == 0) ? 0 : radii.X * radii.Y / Math.Sqrt(rx * rx + ry * ry);
			return center + new Vector(r * cos, r * sin);
		}

		/// <summary>
		/// The font sized in internal units (as pixels), for a page in pixels whose world is in
		/// internal units: GDI+ under Mono draws and measures text in pixels whatever the page unit.
		/// </summary>
		public static Font GetInternalFont(Font font)
		{
			return new Font(font.FontFamily, font.SizeInPoints * 300 / 72, font.Style, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// The size of the text in internal units.
		/// </summary>
		public static Vector MeasureText(string text, Font font)
		{
			lock (typeof(GraphicsUtilites))
			{
				if (measureGraphics == null)
				{
					measureGraphics = Graphics.FromImage(new Bitmap(1, 1));
				}
				using (Font internalFont = GetInternalFont(font))
				{
					SizeF size = measureGraphics.MeasureString(text, internalFont);
					return new Vector(size.Width, size.Height);
				}
			}
		}
	}
}
