using System.Drawing;
using System.Drawing.Drawing2D;
using JalveVex.Framework.Text;

namespace JalveVex.Framework.Drawing
{
	/// <summary>
	/// A drawing surface in internal units. Screens, bitmaps and exported files are drawn through
	/// it; angles are in degrees, clockwise from 3 o'clock.
	/// </summary>
	public abstract class GraphicStream
	{
		public abstract void Flush();

		/// <summary>
		/// Starts a group: a Transform or ClipRectangle inside it ends with its EndGroup.
		/// </summary>
		public abstract void BeginGroup();
		public abstract void EndGroup();

		public abstract void DrawLine(Stroke stroke, Vector[] points);
		public abstract void DrawPolygon(Stroke stroke, Vector[] points);
		public abstract void DrawRectangle(Stroke stroke, VectorRectangle rectangle);
		public abstract void FillPolygon(Fill fill, Vector[] points, FillMode fillMode);
		public abstract void FillRectangle(Fill fill, VectorRectangle rect);
		public abstract void DrawArc(Stroke stroke, VectorRectangle rect, double startAngle, double sweepAngle);
		public abstract void DrawCircle(Stroke stroke, Vector center, double radius);
		public abstract void DrawEllipse(Stroke stroke, VectorRectangle rect);
		public abstract void DrawPie(Stroke stroke, VectorRectangle rect, double startAngle, double sweepAngle);
		public abstract void FillCircle(Fill fill, Vector center, double radius);
		public abstract void FillEllipse(Fill fill, VectorRectangle rectangle);
		public abstract void FillPie(Fill fill, VectorRectangle rect, double startAngle, double sweepAngle);
		public abstract void DrawImage(Image image, VectorRectangle destRect, VectorRectangle srcRect, GraphicsUnit srcUnit);

		/// <summary>
		/// Draws the text centred on the point, turned by the angle.
		/// </summary>
		public abstract void DrawText(string str, Font font, Fill fill, Vector centerPoint, double angle);
		public abstract void DrawText(string str, Font font, Fill fill, VectorRectangle layoutRect, ContentAlignment align);
		public abstract void DrawHtmlText(VectorRectangle layoutRect, FormattedText formatedText);
		public abstract void DrawGraphicsPath(Stroke stroke, GraphicsPath path);
		public abstract void FillPath(Fill fill, GraphicsPath path);
		public abstract void SetSmoothMode(bool smooth);

		/// <summary>
		/// Applies the matrix to what is drawn after it, before the transforms already set.
		/// </summary>
		public abstract void Transform(Matrix m);
		public abstract void ClipRectangle(VectorRectangle rectangle);
	}
}
