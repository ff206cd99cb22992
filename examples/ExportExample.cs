/*
 * Draws one fixed picture into two export backends, writing SVG to out.svg and SWF to out.swf.
 * Draw uses only GraphicStream calls, so the same code serves both exporters: a grouped set of
 * shapes, a gradient, a dashed line, a pie, text and a small bitmap.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Export;

namespace Examples
{
	/// <summary>
	/// Draws a small picture through SVGExport and FlashExport into out.svg and out.swf.
	/// </summary>
	public class ExportExample
	{
		public static void Draw(GraphicStream stream)
		{
			// The 16×16 bitmap is drawn with GDI+ first. DrawImage below takes its whole source
			// rectangle in pixels and stretches it to 150×150.
			Bitmap image = new Bitmap(16, 16);
			using (Graphics g = Graphics.FromImage(image))
			{
				g.Clear(Color.Yellow);
				g.FillEllipse(Brushes.Blue, 2, 2, 12, 12);
			}
			stream.BeginGroup();
			stream.FillPolygon(new SolidFill(Color.SeaGreen), new Vector[] { new Vector(50, 50), new Vector(350, 80), new Vector(200, 300) }, FillMode.Alternate);
			stream.FillEllipse(new LinearGradientFill(Color.Red, Color.Navy, 45), new VectorRectangle(400, 50, 300, 200));
			stream.DrawLine(new SimpleStroke(LineStyle.Dash, Color.Black, 6), new Vector[] { new Vector(50, 350), new Vector(700, 350) });
			stream.FillPie(new SolidFill(Color.Orange), new VectorRectangle(50, 400, 200, 200), 0, 270);
			stream.DrawPie(new SimpleStroke(LineStyle.Solid, Color.Black, 3), new VectorRectangle(50, 400, 200, 200), 0, 270);
			stream.DrawText("JalveVex", new Font("Arial", 14), new SolidFill(Color.Purple), new Vector(620, 500), 0);
			stream.DrawImage(image, new VectorRectangle(300, 420, 150, 150), new VectorRectangle(0, 0, 16, 16), GraphicsUnit.Pixel);
			stream.EndGroup();
			// Flush comes after EndGroup and before Draw returns, so the output is written while
			// the caller's using block still has the file open.
			stream.Flush();
		}

		public static void Run()
		{
			Vector size = new Vector(240, 200);
			using (FileStream svg = new FileStream("out.svg", FileMode.Create))
			{
				Draw(SVGExport.Instance.GetGraphicStream(svg, size));
			}
			using (FileStream swf = new FileStream("out.swf", FileMode.Create))
			{
				Draw(FlashExport.Instance.GetGraphicStream(swf, size));
			}
		}
	}
}
