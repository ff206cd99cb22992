using System.Drawing;
using JalveVex.Framework.Drawing;

namespace JalveVex.Instrumentation.Model
{
	/// <summary>
	/// A text centred in the rectangle of Size around Center, filled with Fill.
	/// </summary>
	public class Label : Element
	{
		private string text = "";
		private Vector center;
		private Vector size;
		private Fill fill = new SolidFill(Color.Black);
		private FontDescriptor font = new FontDescriptor("Microsoft Sans Serif", 8);

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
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

		public Fill Fill
		{
			get
			{
				return fill;
			}
			set
			{
				fill = value;
			}
		}

		public FontDescriptor Font
		{
			get
			{
				return font;
			}
			set
			{
				font = value;
			}
		}

		public override void Paint(GraphicStream stream)
		{
			if (fill == null || text == "")
				return;
			using (Font f = font.CreateFont())
			{
				stream.DrawText(text, f, fill, new VectorRectangle(center - size / 2, size), ContentAlignment.MiddleCenter);
			}
		}
	}
}
