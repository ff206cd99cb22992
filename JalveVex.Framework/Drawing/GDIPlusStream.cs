/*
 * Draws through a GDI+ Graphics in internal units of 1/300 inch. The constructor sets the page to
 * Document units at scale 1, so one world unit is one internal unit. Each shape call builds a
 * GraphicsPath and passes it either to Draw, which strokes it with a pen from the Stroke, or to
 * FillPath, which fills it with a brush from the Fill spread over the path's bounds. Text calls
 * switch the page to pixels for one DrawString and restore it afterwards. BeginGroup and EndGroup
 * share a stack of saved Graphics states and must be called in pairs.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using JalveVex.Framework.Text;

namespace JalveVex.Framework.Drawing
{
	/// <summary>
	/// The GraphicStream over a GDI+ Graphics, whose page unit becomes Document (internal units).
	/// </summary>
	public class GDIPlusStream : GraphicStream
	{
		private Graphics graphics;
		/// <summary>
		/// Saved states of the open groups, innermost on top. EndGroup pops the state its
		/// BeginGroup pushed; popping an empty stack throws InvalidOperationException.
		/// </summary>
		private Stack states = new Stack();

		public GDIPlusStream(Graphics graphics)
		{
			this.graphics = graphics;
			// This changes the caller's Graphics. Document is 1/300 inch, the same as the internal
			// unit, so coordinates pass through with no scaling.
			graphics.PageUnit = GraphicsUnit.Document;
			graphics.PageScale = 1;
		}

		public override void Flush()
		{
			graphics.Flush();
		}

		public override void BeginGroup()
		{
			// Save captures both the transform and the clip, so the Restore in EndGroup undoes any
			// Transform and ClipRectangle calls made inside the group.
			states.Push(graphics.Save());
		}

		public override void EndGroup()
		{
			graphics.Restore((GraphicsState)states.Pop());
		}

		private static PointF[] ToPoints(Vector[] points)
		{
			PointF[] result = new PointF[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				result[i] = new PointF((float)points[i].X, (float)points[i].Y);
			}
			return result;
		}

		private void Draw(Stroke stroke, GraphicsPath path)
		{
			// A null stroke draws nothing, and so does a stroke whose CreatePen returns null, such
			// as EmptyStroke. The pen is disposed after this one path.
			Pen pen = stroke == null ? null : stroke.CreatePen();
			if (pen != null)
			{
				using (pen)
				{
					graphics.DrawPath(pen, path);
				}
			}
		}

		public override void FillPath(Fill fill, GraphicsPath path)
		{
			if (fill != null)
			{
				// The brush spans the path's bounds, so a LinearGradientFill runs across the shape
				// itself rather than the page. A null fill draws nothing.
				using (Brush brush = fill.CreateBrush(new VectorRectangle(path.GetBounds())))
				{
					graphics.FillPath(brush, path);
				}
			}
		}

		public override void DrawGraphicsPath(Stroke stroke, GraphicsPath path)
		{
			Draw(stroke, path);
		}

		public override void DrawLine(Stroke stroke, Vector[] points)
		{
			GraphicsPath path = new GraphicsPath();
			path.AddLines(ToPoints(points));
			Draw(stroke, path);
		}

		public override void DrawPolygon(Stroke stroke, Vector[] points)
		{
			GraphicsPath path = new GraphicsPath();
			path.AddPolygon(ToPoints(points));
			Draw(stroke, path);
		}

		public override void DrawRectangle(Stroke stroke, VectorRectangle rectangle)
		{
			GraphicsPath path = new GraphicsPath();
			// The rectangle is normalized first so that one given with a negative width or height
			// covers the same area. For example, (10, 10, -4, 6) becomes (6, 10, 4, 6).
			path.AddRectangle((RectangleF)rectangle.GetPositiveRectangle());
			Draw(stroke, path);
		}

		public override void FillPolygon(Fill fill, Vector[] points, FillMode fillMode)
		{
			GraphicsPath path = new GraphicsPath(fillMode);
			path.AddPolygon(ToPoints(points));
			FillPath(fill, path);
		}

		public override void FillRectangle(Fill fill, VectorRectangle rect)
		{
			GraphicsPath path = new GraphicsPath();
			path.AddRectangle((RectangleF)rect.GetPositiveRectangle());
			FillPath(fill, path);
		}

		public override void DrawArc(Stroke stroke, VectorRectangle rect, double startAngle, double sweepAngle)
		{
			GraphicsPath path = new GraphicsPath();
			path.AddArc((RectangleF)rect, (float)startAngle, (float)sweepAngle);
			Draw(stroke, path);
		}

		public override void DrawCircle(Stroke stroke, Vector center, double radius)
		{
			// This is the bounding square of the circle: centre (10, 20) with radius 5 gives the
			// rectangle (5, 15, 10, 10).
			DrawEllipse(stroke, new VectorRectangle(center.X - radius, center.Y - radius, 2 * radius, 2 * radius));
		}

		public override void DrawEllipse(Stroke stroke, VectorRectangle rect)
		{
			GraphicsPath path = new GraphicsPath();
			path.AddEllipse((RectangleF)rect);
			Draw(stroke, path);
		}

		public override void DrawPie(Stroke stroke, VectorRectangle rect, double startAngle, double sweepAngle)
		{
			GraphicsPath path = new GraphicsPath();
			path.AddPie((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height, (float)startAngle, (float)sweepAngle);
			Draw(stroke, path);
		}

		public override void FillCircle(Fill fill, Vector center, double radius)
		{
			FillEllipse(fill, new VectorRectangle(center.X - radius, center.Y - radius, 2 * radius, 2 * radius));
		}

		public override void FillEllipse(Fill fill, VectorRectangle rectangle)
		{
			GraphicsPath path = new GraphicsPath();
			path.AddEllipse((RectangleF)rectangle);
			FillPath(fill, path);
		}

		public override void FillPie(Fill fill, VectorRectangle rect, double startAngle, double sweepAngle)
		{
			GraphicsPath path = new GraphicsPath();
			path.AddPie((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height, (float)startAngle, (float)sweepAngle);
			FillPath(fill, path);
		}

		public override void DrawImage(Image image, VectorRectangle destRect, VectorRectangle srcRect, GraphicsUnit srcUnit)
		{
			graphics.DrawImage(image, (RectangleF)destRect, (RectangleF)srcRect, srcUnit);
		}

		/// <summary>
		/// Turns the page to pixels and scales the world to keep internal units, for text drawn
		/// with GraphicsUtilites.GetInternalFont.
		/// </summary>
		private GraphicsState BeginText()
		{
			// The state is saved before the page unit changes, so the caller's Restore brings back
			// Document units and the previous world transform.
			GraphicsState state = graphics.Save();
			// k is device pixels per internal unit. At 96 dpi it is 0.32, so 300 units still come
			// to 96 pixels, one inch. Appending the scale applies it after the world transforms
			// already set, so those keep working in internal units.
			float k = graphics.DpiX / 300f;
			graphics.PageUnit = GraphicsUnit.Pixel;
			graphics.ScaleTransform(k, k, MatrixOrder.Append);
			return state;
		}

		public override void DrawText(string str, Font font, Fill fill, Vector centerPoint, double angle)
		{
			// The brush covers the text's measured box, centred on the point, so a gradient spans
			// the text rather than the page.
			Vector size = Utilities.GraphicsUtilites.MeasureText(str, font);
			using (Brush brush = fill.CreateBrush(new VectorRectangle(centerPoint - size / 2, size)))
			using (StringFormat format = new StringFormat())
			using (Font internalFont = Utilities.GraphicsUtilites.GetInternalFont(font))
			{
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				GraphicsState state = BeginText();
				// Both transforms are prepended. The text, drawn centred at the origin, is
				// therefore first rotated about itself and then moved to the centre point. In the
				// other order it would rotate around the world origin.
				graphics.TranslateTransform((float)centerPoint.X, (float)centerPoint.Y);
				graphics.RotateTransform((float)angle);
				graphics.DrawString(str, internalFont, brush, 0, 0, format);
				graphics.Restore(state);
			}
		}

		public override void DrawText(string str, Font font, Fill fill, VectorRectangle layoutRect, ContentAlignment align)
		{
			using (Brush brush = fill.CreateBrush(layoutRect))
			using (StringFormat format = new StringFormat())
			using (Font internalFont = Utilities.GraphicsUtilites.GetInternalFont(font))
			{
				// ContentAlignment values are single bits, so the base-2 log gives the bit index.
				// The rows use bits 0–2, 4–6 and 8–10, so % 4 picks the column and / 4 picks the
				// row. For example, MiddleRight is 64, index 6: column 2 (Far), row 1 (Center).
				int a = (int)Math.Round(Math.Log((double)align, 2));
				StringAlignment[] alignments = { StringAlignment.Near, StringAlignment.Center, StringAlignment.Far };
				// ContentAlignment has one bit a place: three a row, top row first.
				format.Alignment = alignments[a % 4];
				format.LineAlignment = alignments[a / 4];
				GraphicsState state = BeginText();
				graphics.DrawString(str, internalFont, brush, (RectangleF)layoutRect, format);
				graphics.Restore(state);
			}
		}

		public override void DrawHtmlText(VectorRectangle layoutRect, FormattedText formatedText)
		{
			DrawText(formatedText.Text, new Font("Arial", 12), new SolidFill(Color.Black), layoutRect, ContentAlignment.TopLeft);
		}

		public override void SetSmoothMode(bool smooth)
		{
			// Antialiasing is switched for shapes and text together. When it is off, text uses the
			// system's default rendering.
			graphics.SmoothingMode = smooth ? SmoothingMode.AntiAlias : SmoothingMode.None;
			graphics.TextRenderingHint = smooth ? System.Drawing.Text.TextRenderingHint.AntiAlias : System.Drawing.Text.TextRenderingHint.SystemDefault;
		}

		public override void Transform(Matrix m)
		{
			graphics.MultiplyTransform(m);
		}

		public override void ClipRectangle(VectorRectangle rectangle)
		{
			// IntersectClip can only narrow the current clip. The clip widens again only when the
			// enclosing group ends.
			graphics.IntersectClip((RectangleF)rectangle.GetPositiveRectangle());
		}
	}
}
