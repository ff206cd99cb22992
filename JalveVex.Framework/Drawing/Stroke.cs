using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace JalveVex.Framework.Drawing
{
	public enum LineStyle
	{
		Solid,
		Dash
	}

	/// <summary>
	/// How a line is drawn.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public abstract class Stroke
	{
		/// <summary>
		/// A GDI+ pen of this stroke, or null when nothing is drawn.
		/// </summary>
		public abstract Pen CreatePen();
	}

	/// <summary>
	/// A line of one colour, style and width (internal units).
	/// </summary>
	public class SimpleStroke : Stroke
	{
		private LineStyle lineStyle;
		private Color color;
		private double width;

		public SimpleStroke()
		{
		}

		public SimpleStroke(LineStyle lineStyle, Color color, double width)
		{
			this.lineStyle = lineStyle;
			this.color = color;
			this.width = width;
		}

		public LineStyle LineStyle
		{
			get
			{
				return lineStyle;
			}
			set
			{
				lineStyle = value;
			}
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

		public double Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}

		public override Pen CreatePen()
		{
			Pen pen = new Pen(color, (float)width);
			if (lineStyle == LineStyle.Dash)
			{
				pen.DashStyle = DashStyle.Dash;
			}
			return pen;
		}
	}

	/// <summary>
	/// No line at all.
	/// </summary>
	public class EmptyStroke : Stroke
	{
		public override Pen CreatePen()
		{
			return null;
		}
	}
}
