/*
 * Turns the drawing calls of a GraphicStream into SVG elements written straight to an
 * XmlTextWriter. The constructor opens the root svg element, and Flush closes every open element
 * and the document, so Flush must come last. Transform and ClipRectangle each open a g element
 * that stays open; a counter per group records how many, so EndGroup closes exactly those.
 * Gradients become linearGradient elements written just before their shape, and clip and gradient
 * ids share one counter, so each id is unique in the document.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Text;
using JalveVex.Framework.Utilities;

namespace JalveVex.Framework.Export
{
	/// <summary>
	/// GraphicStream that writes an svg document of the given size (pixels) whose viewBox holds
	/// the drawing in internal units. Groups become g elements; a transform or a clip inside a
	/// group opens one more g that the group's end closes.
	/// </summary>
	public class SVGStream : GraphicStream
	{
		/// <summary>
		/// The invariant culture keeps a dot as the decimal separator whatever the machine's
		/// locale.
		/// </summary>
		private static readonly NumberFormatInfo format = CultureInfo.InvariantCulture.NumberFormat;

		private XmlTextWriter writer;
		//the number of g elements opened in each group
		private System.Collections.Stack groups = new System.Collections.Stack();
		/// <summary>
		/// Count of g elements opened at the current group level; BeginGroup saves it and restarts
		/// it at 0.
		/// </summary>
		private int opened = 0;
		/// <summary>
		/// One counter serves clip and gradient ids, giving for example clip0, gradient1, clip2.
		/// </summary>
		private int nextId = 0;

		public SVGStream( XmlTextWriter writer, Vector size, VectorRectangle viewBox )
		{
			this.writer = writer;
			writer.WriteStartDocument();
			writer.WriteStartElement( "svg", "http://www.w3.org/2000/svg" );
			writer.WriteAttributeString( "xmlns", "xlink", null, "http://www.w3.org/1999/xlink" );
			writer.WriteAttributeString( "width", N( size.X ) );
			writer.WriteAttributeString( "height", N( size.Y ) );
			writer.WriteAttributeString( "viewBox", N( viewBox.X, viewBox.Y, viewBox.Width, viewBox.Height ) );
		}

		private static string N( params double[] values )
		{
			string[] result = new string[ values.Length ];
			for ( int i = 0; i < values.Length; i++ )
				result[ i ] = Math.Round( values[ i ], 3 ).ToString( format );
			return string.Join( " ", result );
		}

		private static string N( Vector[] points )
		{
			StringBuilder result = new StringBuilder();
			foreach ( Vector p in points )
				result.Append( N( p.X, p.Y ) ).Append( ' ' );
			// Joins the pairs with spaces: (1,2), (3,4) gives "1 2 3 4".
			return result.ToString().Trim();
		}

		private static string ColorText( Color color )
		{
			// Lowercase hex without alpha: red 255, green 128, blue 0 gives #ff8000. Alpha goes to
			// separate opacity attributes.
			return string.Format( "#{0:x2}{1:x2}{2:x2}", color.R, color.G, color.B );
		}

		public override void Flush()
		{
			// Groups left open are ended first, then the g elements opened outside any group, then
			// the svg root.
			while ( groups.Count > 0 )
				EndGroup();
			CloseOpened();
			writer.WriteEndDocument();
			writer.Flush();
		}

		public override void BeginGroup()
		{
			groups.Push( opened );
			opened = 0;
		}

		public override void EndGroup()
		{
			CloseOpened();
			// Restores the outer level's count after this level's own g elements are closed.
			opened = (int)groups.Pop();
		}

		private void CloseOpened()
		{
			for ( ; opened > 0; opened-- )
				writer.WriteEndElement();
		}

		public override void Transform( Matrix m )
		{
			float[] e = m.Elements;
			writer.WriteStartElement( "g" );
			// Elements are m11, m12, m21, m22, dx, dy, the same order as SVG's matrix(a b c d e
			// f).
			writer.WriteAttributeString( "transform", "matrix(" + N( e[ 0 ], e[ 1 ], e[ 2 ], e[ 3 ], e[ 4 ], e[ 5 ] ) + ")" );
			opened++;
		}

		public override void ClipRectangle( VectorRectangle rectangle )
		{
			// The clipPath is written in place and a g that refers to it is opened; everything
			// drawn until the group ends is clipped.
			string id = "clip" + nextId++;
			writer.WriteStartElement( "clipPath" );
			writer.WriteAttributeString( "id", id );
			writer.WriteStartElement( "rect" );
			Rect( rectangle.GetPositiveRectangle() );
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteStartElement( "g" );
			writer.WriteAttributeString( "clip-path", "url(#" + id + ")" );
			opened++;
		}

		public override void SetSmoothMode( bool smooth )
		{
		}

		//starts the element and writes its stroke and fill; the caller ends it
		private void Start( string name, Stroke stroke, Fill fill )
		{
			string fillText = "none";
			LinearGradientFill gradient = fill as LinearGradientFill;
			if ( gradient != null )
			{
				string id = "gradient" + nextId++;
				writer.WriteStartElement( "linearGradient" );
				writer.WriteAttributeString( "id", id );
				// Rotates the gradient by Angle degrees about the middle of the shape's bounding
				// box, which is the default gradient space.
				writer.WriteAttributeString( "gradientTransform", "rotate(" + N( gradient.Angle, 0.5, 0.5 ) + ")" );
				Stop( "0", gradient.Color1 );
				Stop( "1", gradient.Color2 );
				writer.WriteEndElement();
				fillText = "url(#" + id + ")";
			}
			else if ( fill != null )
				fillText = ColorText( fill.GetReplaceColor() );
			writer.WriteStartElement( name );
			writer.WriteAttributeString( "fill", fillText );
			// Opacity is written only for a solid fill with alpha below 255; gradient stops carry
			// their own opacity.
			if ( fill != null && gradient == null && fill.GetReplaceColor().A < 255 )
				writer.WriteAttributeString( "fill-opacity", N( fill.GetReplaceColor().A / 255.0 ) );
			SimpleStroke simple = stroke as SimpleStroke;
			if ( simple != null )
			{
				writer.WriteAttributeString( "stroke", ColorText( simple.Color ) );
				writer.WriteAttributeString( "stroke-width", N( simple.Width ) );
				if ( simple.Color.A < 255 )
					writer.WriteAttributeString( "stroke-opacity", N( simple.Color.A / 255.0 ) );
				if ( simple.LineStyle == LineStyle.Dash )
					writer.WriteAttributeString( "stroke-dasharray", N( simple.Width * 3, simple.Width ) );
			}
		}

		private void Stop( string offset, Color color )
		{
			writer.WriteStartElement( "stop" );
			writer.WriteAttributeString( "offset", offset );
			writer.WriteAttributeString( "stop-color", ColorText( color ) );
			writer.WriteAttributeString( "stop-opacity", N( color.A / 255.0 ) );
			writer.WriteEndElement();
		}

		//the place and size of a rect element
		private void Rect( VectorRectangle r )
		{
			writer.WriteAttributeString( "x", N( r.X ) );
			writer.WriteAttributeString( "y", N( r.Y ) );
			writer.WriteAttributeString( "width", N( r.Width ) );
			writer.WriteAttributeString( "height", N( r.Height ) );
		}

		private void Shape( string name, Stroke stroke, Fill fill, params string[] attributes )
		{
			Start( name, stroke, fill );
			// Extra attributes come as name, value pairs, such as "points" followed by its list.
			for ( int i = 0; i < attributes.Length; i += 2 )
				writer.WriteAttributeString( attributes[ i ], attributes[ i + 1 ] );
			writer.WriteEndElement();
		}

		public override void DrawLine( Stroke stroke, Vector[] points )
		{
			// With no fill, Start writes fill="none", so the polyline is only stroked.
			Shape( "polyline", stroke, null, "points", N( points ) );
		}

		public override void DrawPolygon( Stroke stroke, Vector[] points )
		{
			Shape( "polygon", stroke, null, "points", N( points ) );
		}

		public override void FillPolygon( Fill fill, Vector[] points, FillMode fillMode )
		{
			Shape( "polygon", null, fill, "points", N( points ),
				"fill-rule", fillMode == FillMode.Alternate ? "evenodd" : "nonzero" );
		}

		public override void DrawRectangle( Stroke stroke, VectorRectangle rectangle )
		{
			FillRectangle( stroke, null, rectangle );
		}

		public override void FillRectangle( Fill fill, VectorRectangle rect )
		{
			FillRectangle( null, fill, rect );
		}

		private void FillRectangle( Stroke stroke, Fill fill, VectorRectangle rect )
		{
			Start( "rect", stroke, fill );
			// A negative width or height is an error for an SVG rect, so the rectangle is
			// normalised first.
			Rect( rect.GetPositiveRectangle() );
			writer.WriteEndElement();
		}

		private void Ellipse( Stroke stroke, Fill fill, VectorRectangle rect )
		{
			Shape( "ellipse", stroke, fill, "cx", N( rect.CenterX ), "cy", N( rect.CenterY ),
				"rx", N( Math.Abs( rect.Width / 2 ) ), "ry", N( Math.Abs( rect.Height / 2 ) ) );
		}

		public override void DrawCircle( Stroke stroke, Vector center, double radius )
		{
			Ellipse( stroke, null, new VectorRectangle( center.X - radius, center.Y - radius, 2 * radius, 2 * radius ) );
		}

		public override void DrawEllipse( Stroke stroke, VectorRectangle rect )
		{
			Ellipse( stroke, null, rect );
		}

		public override void FillCircle( Fill fill, Vector center, double radius )
		{
			Ellipse( null, fill, new VectorRectangle( center.X - radius, center.Y - radius, 2 * radius, 2 * radius ) );
		}

		public override void FillEllipse( Fill fill, VectorRectangle rectangle )
		{
			Ellipse( null, fill, rectangle );
		}

		//an arc of the ellipse; a pie goes from the centre to the arc and back
		private void Arc( Stroke stroke, Fill fill, VectorRectangle rect, double startAngle, double sweepAngle, bool pie )
		{
			// A sweep of 360 degrees or more is drawn as the whole ellipse, because an arc whose
			// start and end meet draws nothing.
			if ( Math.Abs( sweepAngle ) >= 360 )
			{
				Ellipse( stroke, fill, rect );
				return;
			}
			Vector radii = rect.Size / 2;
			Vector start = GraphicsUtilites.GetEllipsePoint( rect.Center, radii, startAngle );
			Vector end = GraphicsUtilites.GetEllipsePoint( rect.Center, radii, startAngle + sweepAngle );
			// Builds a path arc between the points GraphicsUtilites.GetEllipsePoint gives for both
			// angles. The large-arc flag is 1 past 180 degrees and the sweep flag is 1 for a
			// positive sweep, so start 0 with sweep 270 gives "A rx ry 0 1 1". A pie adds a move
			// to the centre, a line to the start, and Z.
			string d = ( pie ? "M " + N( rect.CenterX, rect.CenterY ) + " L " : "M " ) + N( start.X, start.Y ) +
				" A " + N( radii.X, radii.Y ) + " 0 " + ( Math.Abs( sweepAngle ) > 180 ? "1 " : "0 " ) +
				( sweepAngle > 0 ? "1 " : "0 " ) + N( end.X, end.Y ) + ( pie ? " Z" : "" );
			Shape( "path", stroke, fill, "d", d );
		}

		public override void DrawArc( Stroke stroke, VectorRectangle rect, double startAngle, double sweepAngle )
		{
			Arc( stroke, null, rect, startAngle, sweepAngle, false );
		}

		public override void DrawPie( Stroke stroke, VectorRectangle rect, double startAngle, double sweepAngle )
		{
			Arc( stroke, null, rect, startAngle, sweepAngle, true );
		}

		public override void FillPie( Fill fill, VectorRectangle rect, double startAngle, double sweepAngle )
		{
			Arc( null, fill, rect, startAngle, sweepAngle, true );
		}

		private static string PathData( GraphicsPath path )
		{
			StringBuilder d = new StringBuilder();
			PointF[] points = path.PathPoints;
			byte[] types = path.PathTypes;
			for ( int i = 0; i < points.Length; i++ )
			{
				// The low three bits give the point type: 0 starts a figure and 1 is a line. A
				// Bezier takes three points, two controls here and its end point written by the
				// shared append below; the 0x80 bit closes the subpath after that point.
				switch ( types[ i ] & 7 )
				{
					case (byte)PathPointType.Start:
						d.Append( "M " );
						break;
					case (byte)PathPointType.Line:
						d.Append( "L " );
						break;
					default:
						d.Append( "C " ).Append( N( points[ i ].X, points[ i ].Y ) ).Append( ' ' );
						i++;
						d.Append( N( points[ i ].X, points[ i ].Y ) ).Append( ' ' );
						i++;
						break;
				}
				d.Append( N( points[ i ].X, points[ i ].Y ) ).Append( ' ' );
				if ( ( types[ i ] & (byte)PathPointType.CloseSubpath ) != 0 )
					d.Append( "Z " );
			}
			return d.ToString().Trim();
		}

		public override void DrawGraphicsPath( Stroke stroke, GraphicsPath path )
		{
			Shape( "path", stroke, null, "d", PathData( path ) );
		}

		public override void FillPath( Fill fill, GraphicsPath path )
		{
			Shape( "path", null, fill, "d", PathData( path ),
				"fill-rule", path.FillMode == FillMode.Alternate ? "evenodd" : "nonzero" );
		}

		//the visible part of the image as embedded PNG data
		public override void DrawImage( Image image, VectorRectangle destRect, VectorRectangle srcRect, GraphicsUnit srcUnit )
		{
			// Copies the source rectangle into a bitmap of its rounded size, at least 1 by 1, and
			// embeds it as PNG, so only the visible part is stored.
			using ( Bitmap part = new Bitmap( Math.Max( 1, (int)Math.Round( srcRect.Width ) ), Math.Max( 1, (int)Math.Round( srcRect.Height ) ) ) )
			using ( MemoryStream png = new MemoryStream() )
			{
				using ( Graphics g = Graphics.FromImage( part ) )
					g.DrawImage( image, new Rectangle( 0, 0, part.Width, part.Height ), (RectangleF)srcRect, srcUnit );
				part.Save( png, ImageFormat.Png );
				writer.WriteStartElement( "image" );
				writer.WriteAttributeString( "x", N( destRect.X ) );
				writer.WriteAttributeString( "y", N( destRect.Y ) );
				writer.WriteAttributeString( "width", N( destRect.Width ) );
				writer.WriteAttributeString( "height", N( destRect.Height ) );
				// With "none", the picture is stretched to fill destRect exactly.
				writer.WriteAttributeString( "preserveAspectRatio", "none" );
				writer.WriteAttributeString( "href", "http://www.w3.org/1999/xlink", "data:image/png;base64," + Convert.ToBase64String( png.ToArray() ) );
				writer.WriteEndElement();
			}
		}

		private void Text( string str, Font font, Fill fill, double x, double y, string anchor, string baseline, string transform )
		{
			Start( "text", null, fill );
			writer.WriteAttributeString( "x", N( x ) );
			writer.WriteAttributeString( "y", N( y ) );
			writer.WriteAttributeString( "text-anchor", anchor );
			writer.WriteAttributeString( "dominant-baseline", baseline );
			// Falls back to Name when OriginalFontName is null.
			writer.WriteAttributeString( "font-family", font.OriginalFontName ?? font.Name );
			writer.WriteAttributeString( "font-size", N( font.SizeInPoints * Unit.Point.K ) );
			if ( transform != null )
				writer.WriteAttributeString( "transform", transform );
			writer.WriteString( str );
			writer.WriteEndElement();
		}

		public override void DrawText( string str, Font font, Fill fill, Vector centerPoint, double angle )
		{
			// The text is centred on the point both ways; a non-zero angle rotates it in degrees
			// about that same point.
			Text( str, font, fill, centerPoint.X, centerPoint.Y, "middle", "central",
				angle == 0 ? null : "rotate(" + N( angle, centerPoint.X, centerPoint.Y ) + ")" );
		}

		public override void DrawText( string str, Font font, Fill fill, VectorRectangle layoutRect, ContentAlignment align )
		{
			// ContentAlignment values are single bits, so log2 gives 0, 1, 2 for the top row, 4,
			// 5, 6 for the middle and 8, 9, 10 for the bottom. MiddleRight is 64, so a = 6: anchor
			// end at x = X + Width, and baseline central at y = Y + Height / 2.
			int a = (int)Math.Round( Math.Log( (double)align, 2 ) );
			// ContentAlignment has one bit a place: three a row, top row first.
			string[] anchors = { "start", "middle", "end" };
			string[] baselines = { "text-before-edge", "central", "text-after-edge" };
			Text( str, font, fill, layoutRect.X + layoutRect.Width * ( a % 4 ) / 2, layoutRect.Y + layoutRect.Height * ( a / 4 ) / 2,
				anchors[ a % 4 ], baselines[ a / 4 ], null );
		}

		public override void DrawHtmlText( VectorRectangle layoutRect, FormattedText formatedText )
		{
			// Only the plain Text is drawn, in 12-point black Arial at the top left of layoutRect.
			DrawText( formatedText.Text, new Font( "Arial", 12 ), new SolidFill( Color.Black ), layoutRect, ContentAlignment.TopLeft );
		}
	}
}
