using System.ComponentModel;
using System.Drawing;

namespace JalveVex.Framework.Drawing
{
	/// <summary>
	/// How a figure is filled.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public abstract class Fill
	{
		/// <summary>
		/// The one colour that stands for the fill where a format has no gradients.
		/// </summary>
		public abstract Color GetReplaceColor();

		/// <summary>
		/// A GDI+ brush of this fill over the given bounds.
		/// </summary>
		public abstract Brush CreateBrush(VectorRectangle bounds);

		public static implicit operator Fill(Color color)
		{
			return new SolidFill(color);
		}
	}

	public class SolidFill : Fill
	{
		private Color color;

		public SolidFill()
		{
		}

		public SolidFill(Color color)
		{
			this.color = color;
		}

		public Color Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
			}
		}

		public override Color GetReplaceColor()
		{
			return color;
		}

		public override Brush CreateBrush(VectorRectangle bounds)
		{
			return new SolidBrush(color);
		}
	}

	/// <summary>
	/// A linear gradient from Color1 to Color2 along Angle (degrees, clockwise from the x axis).
	/// </summary>
	public class LinearGradientFill : Fill
	{
		private Color color1;
		private Color color2;
		private double angle;

		public LinearGradientFill()
		{
		}

		public LinearGradientFill(Color color1, Color color2, double angle)
		{
			this.color1 = color1;
			this.color2 = color2;
			this.angle = angle;
		}

		public Color Color1
		{
			get
			{
				return color1;
			}
			set
			{
				color1 = value;
			}
		}

		public Color Color2
		{
			get
			{
				return color2;
			}
			set
			{
				color2 = value;
			}
		}

		public double Angle
		{
			get
			{
				return angle;
			}
			set
			{
				angle = value;
			}
		}

		/// <summary>
		/// The colour halfway between the two.
		/// </summary>
		public override Color GetReplaceColor()
		{
			return Color.FromArgb((color1.A + color2.A) / 2, (color1.R + color2.R) / 2,
				(color1.G + color2.G) / 2, (color1.B + color2.B) / 2);
		}

		public override Brush CreateBrush(VectorRectangle bounds)
		{
			RectangleF rect = (RectangleF)bounds.GetPositiveRectangle();
			if (rect.Width <= 0 || rect.Height <= 0)
			{
				return new SolidBrush(GetReplaceColor());
			}
			return new System.Drawing.Drawing2D.LinearGradientBrush(rect, color1, color2, (float)angle);
		}
	}
}
