using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Export;

namespace JalveVex.Instrumentation.Model
{
	public enum PictureFormat
	{
		Svg,
		Swf
	}

	/// <summary>
	/// The root of an instrument: its elements, the styles they draw with, and its Size in
	/// internal units. It hands the mouse (internal units) to its sliders.
	/// </summary>
	public class Instrument : Composite
	{
		/// <summary>
		/// An instrument with no elements, only the "Default" style.
		/// </summary>
		public static readonly Instrument EmptyInstrument = CreateEmpty();

		private Vector size = new Vector(256, 64) * Unit.Pixel.K;
		private List<Styles.Style> styles = new List<Styles.Style>();
		private SliderBase captured;

		private static Instrument CreateEmpty()
		{
			Instrument result = new Instrument();
			result.Name = "Instrument";
			Styles.Style style = new Styles.Style();
			style.Name = "Default";
			style.Fill = new SolidFill(Color.White);
			style.Stroke = new SimpleStroke(LineStyle.Solid, Color.Black, 1);
			result.Styles.Add(style);
			return result;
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

		public List<Styles.Style> Styles
		{
			get
			{
				return styles;
			}
		}

		public Styles.Style GetStyle(string name)
		{
			return styles.Find(s => s.Name == name);
		}

		/// <summary>
		/// The element of that name anywhere in the instrument (itself included), or null.
		/// </summary>
		public Element GetByName(string name)
		{
			return Find(this, name);
		}

		private static Element Find(Element element, string name)
		{
			if (element.Name == name)
				return element;
			Composite composite = element as Composite;
			if (composite != null)
				foreach (Element e in composite.Elements)
				{
					Element found = Find(e, name);
					if (found != null)
						return found;
				}
			return null;
		}

		/// <summary>
		/// Every slider of the instrument.
		/// </summary>
		public List<SliderBase> GetSliders()
		{
			List<SliderBase> sliders = new List<SliderBase>();
			FindSliders(this, sliders);
			return sliders;
		}

		private static void FindSliders(Element element, List<SliderBase> sliders)
		{
			if (element is SliderBase)
				sliders.Add((SliderBase)element);
			Composite composite = element as Composite;
			if (composite != null)
				foreach (Element e in composite.Elements)
					FindSliders(e, sliders);
		}

		public override void Paint(GraphicStream stream)
		{
			UpdateExpressions();
			base.Paint(stream);
		}

		/// <summary>
		/// A bitmap of the instrument at its Size and the given resolution.
		/// </summary>
		public Bitmap CreateImage(double dpi)
		{
			Bitmap image = new Bitmap(Math.Max(1, (int)Math.Round(size.X * dpi / Unit.Inch.K)), Math.Max(1, (int)Math.Round(size.Y * dpi / Unit.Inch.K)));
			image.SetResolution((float)dpi, (float)dpi);
			using (Graphics g = Graphics.FromImage(image))
			{
				g.Clear(Color.White);
				GraphicStream stream = new GDIPlusStream(g);
				stream.SetSmoothMode(true);
				Paint(stream);
			}
			return image;
		}

		/// <summary>
		/// Writes the instrument as SVG or as Flash.
		/// </summary>
		public void SaveAsImage(Stream stream, PictureFormat format)
		{
			Export export = format == PictureFormat.Svg ? SVGExport.Instance : FlashExport.Instance;
			GraphicStream graphicStream = export.GetGraphicStream(stream, size / Unit.Pixel.K);
			Paint(graphicStream);
			graphicStream.Flush();
			export.Flush();
		}

		/// <summary>
		/// Presses the slider whose active needle holds the point.
		/// </summary>
		public void MouseDown(Vector point)
		{
			UpdateExpressions();
			captured = GetSliders().FindLast(s => s.HitTest(point));
			if (captured != null)
				captured.SetState(true, true);
		}

		/// <summary>
		/// Drags the pressed slider to the point; marks Hot the sliders under it.
		/// </summary>
		public void MouseMove(Vector point)
		{
			UpdateExpressions();
			if (captured != null)
			{
				captured.Value = captured.GetValueAt(point);
				UpdateExpressions();
			}
			foreach (SliderBase s in GetSliders())
				s.SetState(s.HitTest(point), s == captured);
		}

		public void MouseUp(Vector point)
		{
			if (captured != null)
				captured.SetState(captured.HitTest(point), false);
			captured = null;
		}
	}
}
