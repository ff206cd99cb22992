using System.Drawing;
using JalveVex.Framework.Drawing;

namespace JalveVex.Instrumentation.Model
{
	public enum BevelStyle
	{
		Flat,
		Raised,
		Dent
	}

	/// <summary>
	/// A rectangle of Size centred on Center, filled with its style, with a raised or dented edge.
	/// </summary>
	public class Frame : Element
	{
		private BevelStyle bevelStyle = BevelStyle.Flat;
		private Vector center;
		private Vector size;

		public BevelStyle BevelStyle
		{
			get
			{
				return bevelStyle;
			}
			set
			{
				bevelStyle = value;
			}
		}

		public Vector Center
		{
			get
			{
				return center;
			}
			set
			{
				center = value;
			}
		}

		public Vector Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
			}
		}

		public override void Paint(GraphicStream stream)
		{
			VectorRectangle r = new VectorRectangle(center - size / 2, size);
			Fill fill = GetFill();
			if (fill != null)
				stream.FillRectangle(fill, r);
			if (bevelStyle != BevelStyle.Flat)
			{
				double w = 2 * Unit.Pixel.K;
				Stroke dark = new SimpleStroke(LineStyle.Solid, Color.Gray, w);
				Stroke light = new SimpleStroke(LineStyle.Solid, Color.WhiteSmoke, w);
				VectorRectangle inner = new VectorRectangle(r.Left + w / 2, r.Top + w / 2, r.Width - w, r.Height - w);
				Vector[] topLeft = { new Vector(inner.Left, inner.Bottom), inner.TopLeft, new Vector(inner.Right, inner.Top) };
				Vector[] bottomRight = { new Vector(inner.Right, inner.Top), inner.BottomRight, new Vector(inner.Left, inner.Bottom) };
				stream.DrawLine(bevelStyle == BevelStyle.Dent ? dark : light, topLeft);
				stream.DrawLine(bevelStyle == BevelStyle.Dent ? light : dark, bottomRight);
			}
			Stroke stroke = GetStroke();
			if (stroke != null)
				stream.DrawRectangle(stroke, r);
		}
	}
}
