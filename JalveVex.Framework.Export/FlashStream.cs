using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Text;
using JalveVex.Framework.Utilities;

namespace JalveVex.Framework.Export
{
	/// <summary>
	/// FlashStream class as well as all the others GraphicStream classes
	/// used to export drawing sessions (to be precise - they're classes to
	/// finilize drawing. FlashStream is non-frameworked class.
	/// </summary>
	public class FlashStream : GraphicStream
	{
		private FlashWriter writer;

		public FlashWriter Writer
		{
			get
			{
				return writer;
			}
		}

		//creates FlashWriter and returns as regular Stream
		public FlashStream( BinaryWriter binaryWriter, Vector size )
		{
			// The document header is written at once; Flush writes the end, so Flush has to come
			// last.
			writer = new FlashWriter( binaryWriter );
			writer.StartDocument( size );
		}

		//overload stream constructor without size
		public FlashStream( BinaryWriter binaryWriter )
			: this( binaryWriter, Vector.Empty ) { }

		// callbacks of memory management
		public override void Flush( )
		{
			writer.EndDocument( );
		}

		//groups children items in one frame behabes pretty like
		//children of a tree group
		public override void BeginGroup( )
		{
			writer.BeginGroup( );
		}

		//as in Win32 API - every group must have an end of group
		public override void EndGroup( )
		{
			writer.EndGroup( );
		}

		//draw line in the flash stream - line is an open path
		public override void DrawLine( Stroke stroke, Vector[] points )
		{
			// Needs at least one point; an empty array throws on points[0].
			//create a framework standart path and fill it with points
			GraphicsPath path = new GraphicsPath( );
			PointF start = new PointF( (float)points[ 0 ].X,
				(float)points[ 0 ].Y );
			PointF end;

			//nice iteration of all the points
			for ( int i = 1; i < points.Length; ++i )
			{
				end = new PointF( (float)points[ i ].X, (float)points[ i ].Y );
				path.AddLine( start, end );
				start = end;
			}

			//processes framework path and places in frame
			ushort index = writer.DefineShape( stroke, new FlashPath( path ) );
			writer.PlaceObject2( index );
		}

		//polygon - closed path - very close to line
		public override void DrawPolygon( Stroke stroke, Vector[] points )
		{
			GraphicsPath path = new GraphicsPath( );
			PointF start = new PointF( (float)points[ 0 ].X,
				(float)points[ 0 ].Y );
			PointF end;

			for ( int i = 1; i < points.Length; ++i )
			{
				end = new PointF( (float)points[ i ].X, (float)points[ i ].Y );
				path.AddLine( start, end );
				start = end;
			}

			//in difference of the line - close path
			path.AddLine( start, new PointF( (float)points[ 0 ].X,
				(float)points[ 0 ].Y ) );

			ushort index = writer.DefineShape( stroke, new FlashPath( path ) );
			writer.PlaceObject2( index );
		}

		//rectangle is a polygon with four points
		public override void DrawRectangle( Stroke stroke, VectorRectangle rectangle )
		{
			GraphicsPath path = new GraphicsPath( );
			path.AddLine( (float)rectangle.Left, (float)rectangle.Top,
				(float)rectangle.Right, (float)rectangle.Top );
			path.AddLine( (float)rectangle.Right, (float)rectangle.Top, 
				(float)rectangle.Right, (float)rectangle.Bottom );
			path.AddLine( (float)rectangle.Right, (float)rectangle.Bottom,
				(float)rectangle.Left, (float)rectangle.Bottom );
			// CloseFigure sets the CloseSubpath flag, and FlashPath adds the fourth side back to
			// the start.
			path.CloseFigure( );
                
			ushort index = writer.DefineShape( stroke, new FlashPath( path ) );
			writer.PlaceObject2( index );
		}

		//fill the polygon using two algorithms
		//specified in GDI FillMode
		public override void FillPolygon( Fill fill, Vector[] points, FillMode fillMode )
		{
			GraphicsPath path = new GraphicsPath( );

			//init the bounding rect for the polygon
            double left = points[ 0 ].X;
			double right = points[ 0 ].X;
			double top = points[ 0 ].Y;
			double bottom = points[ 0 ].Y;

			PointF start = new PointF( (float)points[ 0 ].X,
				(float)points[ 0 ].Y );
			PointF end;

			//at the same time as the path is added, create the bounding rect
			for ( int i = 1; i < points.Length; ++i )
			{
				end = new PointF( (float)points[ i ].X, (float)points[ i ].Y );
				path.AddLine( start, end );

				//extend the rectangle to fill
				left = Math.Min( left, end.X );
				right = Math.Max( right, end.X );
				top = Math.Min( top, end.Y );
				bottom =  Math.Max( bottom, end.Y );

				start = end; 
			}

			//close the polygon
			path.AddLine( start, new PointF( (float)points[ 0 ].X,
				(float)points[ 0 ].Y ) );

			//create the drawn rect
			VectorRectangle fillRect = new VectorRectangle( left, top, right - left, bottom - top );

			//define the shape without stroke (empty) and with fill
			ushort index = writer.DefineShape( fillRect.GetPositiveRectangle( ),
				new EmptyStroke( ), fill, new FlashPath( path ) );

			writer.PlaceObject2( index );
		}

		public override void FillRectangle( Fill fill, VectorRectangle rect )
		{
			GraphicsPath path = new GraphicsPath( );
			path.AddLine( (float)rect.Left, (float)rect.Top,
				(float)rect.Right, (float)rect.Top );
			path.AddLine( (float)rect.Right, (float)rect.Top, 
				(float)rect.Right, (float)rect.Bottom );
			path.AddLine( (float)rect.Right, (float)rect.Bottom, 
				(float)rect.Left, (float)rect.Bottom );
			path.CloseFigure( );

			ushort index = writer.DefineShape( rect.GetPositiveRectangle( ),
				new EmptyStroke( ), fill, new FlashPath( path ) );
			writer.PlaceObject2( index );
		}
		
		//arc is the part of ellipse whith start and sweep angle
		//positive deviation of the angle corresponds to counter-clockwise rotation
		//zero angle is for 3 o'clock
		public override void DrawArc( Stroke stroke, VectorRectangle rect, double startAngle, double sweepAngle )
		{
			GraphicsPath path = new GraphicsPath( );
			path.AddArc( (float)rect.X, (float)rect.Y,
				(float)rect.Width, (float)rect.Height,
				(float)startAngle, (float)sweepAngle );
			ushort index = writer.DefineShape( stroke, new FlashPath( path ) );
			writer.PlaceObject2( index );
		}

		//circle or full ellipse
		public override void DrawCircle( Stroke stroke, Vector center, double radius )
		{
			GraphicsPath path = new GraphicsPath( );
			float x = (float)( center.X - radius );
			float y = (float)( center.Y - radius );
			float width = (float)( 2.0 * radius );
			float height = (float)( 2.0 * radius );
			path.AddEllipse( x, y, width, height );
			ushort index = writer.DefineShape( stroke, new FlashPath( path ) );
			writer.PlaceObject2( index );
		}

		public override void DrawEllipse( Stroke stroke, VectorRectangle rect )
		{
			GraphicsPath path = new GraphicsPath( );
			path.AddEllipse( (float)rect.Left, (float)rect.Top,
				(float)rect.Width, (float)rect.Height );
			ushort index = writer.DefineShape( stroke, new FlashPath( path ) );
			writer.PlaceObject2( index );
		}

		public override void DrawPie( Stroke stroke, VectorRectangle rect, double startAngle, double sweepAngle )
		{
			GraphicsPath path = new GraphicsPath( );
			// Pie closing runs from the arc end to the centre; CloseFigure then adds centre back
			// to the arc start.
			PointF center = new PointF( (float)rect.CenterX, (float)rect.CenterY );
			Vector end = GraphicsUtilites.GetEllipsePoint( rect.Center,
				rect.Size / 2.0, startAngle + sweepAngle );
			path.AddArc( (float)rect.X, (float)rect.Y, (float)rect.Width,
				(float)rect.Height, (float)startAngle, (float)sweepAngle );

			//add line from the last arc point to the origin of the arc
			path.AddLine( new PointF( (float)end.X, (float)end.Y ), center );
			path.CloseFigure();

			ushort index = writer.DefineShape( stroke, new FlashPath( path ) );
			writer.PlaceObject2( index );
		}

		//the same as with ellipse - fill the circle bounding rect
		//with given fill
		public override void FillCircle( Fill fill, Vector center, double radius )
		{
			this.FillEllipse( fill, new VectorRectangle( center.X - radius,
				center.Y - radius, radius * 2.0, radius * 2.0 ) );
		}

		public override void FillEllipse( Fill fill, VectorRectangle rectangle )
		{
			GraphicsPath path = new GraphicsPath( );
			path.AddEllipse( (float)rectangle.Left, (float)rectangle.Top,
				(float)rectangle.Width, (float)rectangle.Height );

			//get more accurate framework rect of the ellipse
			VectorRectangle pathBounds = (VectorRectangle)path.GetBounds();

			ushort index = writer.DefineShape( pathBounds.GetPositiveRectangle( ),
				new EmptyStroke( ), fill, new FlashPath( path ) );
			writer.PlaceObject2( index );			
		}

		//like other figures we have to specify empty stroke
		//instead of performing default behavoiur. It seems 
		//to me more technically correct.
		public override void FillPie( Fill fill, VectorRectangle rect, double startAngle, double sweepAngle )
		{
			GraphicsPath path = new GraphicsPath( );
			PointF center = new PointF( (float)rect.CenterX, (float)rect.CenterY );
			Vector end = GraphicsUtilites.GetEllipsePoint( rect.Center,
				rect.Size / 2.0, startAngle + sweepAngle );
			path.AddArc( (float)rect.X, (float)rect.Y, (float)rect.Width,
				(float)rect.Height, (float)startAngle, (float)sweepAngle );
			path.AddLine( new PointF( (float)end.X, (float)end.Y ), center );
			path.CloseFigure();

			VectorRectangle pathBounds = (VectorRectangle)path.GetBounds();

			ushort index = writer.DefineShape( pathBounds.GetPositiveRectangle( ),
				new EmptyStroke( ), fill, new FlashPath( path ) );
			writer.PlaceObject2( index );
		}

		//the visible part of the source image is drawn into a new bitmap,
		//which is then written to the flash stream
		public override void DrawImage( Image image, VectorRectangle destRect,
			VectorRectangle srcRect, GraphicsUnit srcUnit )
		{
			//get units coef
			double coef = 0;
			// Factor that turns the source rectangle into internal units, so it can be clipped
			// against the destination, which is in internal units.
			switch ( srcUnit )
			{
				case ( GraphicsUnit.Document ):
					coef = Unit.InternalUnit.K;
					break;

				case ( GraphicsUnit.Pixel ):
					coef = Unit.Pixel.K;
					break;

				case ( GraphicsUnit.Inch ):
					coef = Unit.Inch.K;
					break;

				case ( GraphicsUnit.Millimeter ):
					coef = Unit.Millimeter.K;
					break;

				case ( GraphicsUnit.Point ):
					coef = Unit.Point.K;
					break;

				default:
					throw new NotImplementedException( 
						"Unit class doesn't support this unit type" );
			}

			//convert source rectangle with current unit
			srcRect = srcRect * coef;

			//cut off nagative values, to avoid flash problem,
			//with moving object below zero point
			if ( destRect.X < 0 )
			{
				srcRect = new VectorRectangle( srcRect.X - destRect.X,
					srcRect.Y, srcRect.Width + destRect.X, srcRect.Height );

				// The width becomes the old Right, i.e. Width + X, so the right edge stays where
				// it was.
				destRect = new VectorRectangle( 0, destRect.Y,
					destRect.Right, destRect.Height );
			}

			//the same with y
			if ( destRect.Y < 0 )
			{
				srcRect = new VectorRectangle( srcRect.X,
					srcRect.Y - destRect.Y, srcRect.Width, srcRect.Height + destRect.Y );
				destRect = new VectorRectangle( destRect.X, 0,
					destRect.Width, destRect.Bottom );
			}

			//restore the former unit of source rectangle
			srcRect = srcRect / coef;

			//create a Bitmap with the image size in pixels
			Vector pixels = srcRect.Size * coef / Unit.Pixel.K;
			Image imageDraw = new Bitmap( (int)pixels.X, (int)pixels.Y );

			//draw the image in the created bitmap
			Graphics graphicsDraw = Graphics.FromImage( imageDraw );
			graphicsDraw.DrawImage( image, new Rectangle( 0, 0, (int)pixels.X, (int)pixels.Y ),
				(RectangleF)srcRect, srcUnit );

			//draw the image
			ushort index = writer.DrawImage( imageDraw, new Vector( destRect.X, destRect.Y ),
				new Vector( destRect.Width, destRect.Height ) );
			writer.PlaceObject2( index );

			//release the drawing surface and the bitmap
			graphicsDraw.Dispose();
			imageDraw.Dispose();
		}

		public override void DrawText( string str, Font font, Fill fill,
			Vector centerPoint, double angle )
		{
			//get full string size
			Vector strSize = GraphicsUtilites.MeasureText( str, font ) * 1.1;
			double width = strSize.Width;
			double height = strSize.Height;

			//create layout rectangle
			VectorRectangle rect = new VectorRectangle( centerPoint.X - width / 2,
				centerPoint.Y - height / 2, width, height );

			//place rectange in the first quadrant in flash coordinates
			rect = new VectorRectangle( Math.Max( 0, rect.X ), Math.Max( 0, rect.Y ),
				rect.Width, rect.Height );

			ushort index = writer.DrawText( rect, str, font, fill.GetReplaceColor(),
				StringAlignment.Center);		

			//rotate the text about its centre point
			Matrix m = new Matrix( );
			m.RotateAt( (float)angle, new PointF( (float)centerPoint.X, (float)centerPoint.Y ) );

			//place the text object in the frame
			writer.PlaceObject2( index, m );
		}

		public override void DrawText( string str, Font font, Fill fill,
			VectorRectangle layoutRect, ContentAlignment align )
		{
			//get formatted string size
			Vector strSize = GraphicsUtilites.MeasureText( str, font );

			//intelligent pusdoformatting
			int multiLine = (int)Math.Ceiling( strSize.Width / layoutRect.Width );

			//each alignment is computed individually
			switch ( align )
			{
				case ( ContentAlignment.BottomLeft ):
				case ( ContentAlignment.BottomCenter ):
				case ( ContentAlignment.BottomRight ):
					layoutRect = new VectorRectangle( layoutRect.Left,
						layoutRect.Bottom - strSize.Height * multiLine,
						layoutRect.Width, strSize.Height * multiLine );
					break;

				case ( ContentAlignment.MiddleLeft ):
				case ( ContentAlignment.MiddleCenter ):
				case ( ContentAlignment.MiddleRight ):
					layoutRect = new VectorRectangle( layoutRect.Left,
						layoutRect.CenterY - strSize.Height * multiLine / 2,
						layoutRect.Width, strSize.Height * multiLine );
					break;
			}
			StringAlignment alignment = StringAlignment.Near;

			switch ( align )
			{
				case ( ContentAlignment.TopLeft ):
				case ( ContentAlignment.MiddleLeft ):
				case ( ContentAlignment.BottomLeft ):
					alignment = StringAlignment.Near;
					break;

				case ( ContentAlignment.TopCenter ):
				case ( ContentAlignment.MiddleCenter ):
				case ( ContentAlignment.BottomCenter ):
					alignment = StringAlignment.Center;
					break;

				case ( ContentAlignment.TopRight ):
				case ( ContentAlignment.MiddleRight ):
				case ( ContentAlignment.BottomRight ):
					alignment = StringAlignment.Far;
					break;
			}

			//move layout to the first quadrant in flash
			layoutRect = new VectorRectangle( Math.Max( 0, layoutRect.X ), Math.Max( 0, layoutRect.Y ),
				layoutRect.Width, layoutRect.Height );

			//draw the formatted string in the layout rect
			ushort index = writer.DrawText( layoutRect, str, font, fill.GetReplaceColor(), alignment );

			writer.PlaceObject2( index );
		}

		//herites from the DrawText methods
		public override void DrawHtmlText( VectorRectangle layoutRect, FormattedText formatedText )
		{
			// The HTML text is written as plain characters in a fixed font and colour.
			using ( Font font = new Font( "Arial", 12 ) )
				this.DrawText( formatedText.GetHtmlText( ), font,
					new SolidFill( Color.Black ), layoutRect,
					ContentAlignment.MiddleCenter );
		}

		//draws arbitrary path
		public override void DrawGraphicsPath( Stroke stroke, GraphicsPath path )
		{
			ushort index = writer.DefineShape( stroke,
				new FlashPath( (GraphicsPath)path.Clone() ) );
			writer.PlaceObject2( index );
		}

		//fill arbitrary path
		public override void FillPath( Fill fill, GraphicsPath path )
		{
			VectorRectangle fillAreaRect = new VectorRectangle( path.GetBounds( ) );
			ushort index = writer.DefineShape( fillAreaRect.GetPositiveRectangle(),
				new EmptyStroke( ), fill, new FlashPath( (GraphicsPath)path.Clone() ) );
			writer.PlaceObject2( index );
		}

		//edge smoothing can't be switched with Flash movie
		public override void SetSmoothMode( bool smooth )
		{
		}

		//transform every point of the drawing with this matrix
		public override void Transform( Matrix m )
		{
			writer.Transform( m );
		}

		//clip the drawing to the bounding rect
		public override void ClipRectangle( VectorRectangle rectangle )
		{
			writer.Clip( rectangle );
		}
	}
}
