/*
 * Builds a one-frame SWF movie directly into a seekable stream, and StartDocument must come first.
 * DefineShape, DrawImage and DrawText define characters with ids from one counter, which fonts
 * share. PlaceObject2 and Clip put a character at the next depth under the current transform.
 * BeginGroup and EndGroup save and restore the transform and the list of open clips, and closing a
 * group patches each clip's depth in place. EndDocument comes last: it closes the remaining clips,
 * ends the frame and the file, and writes the total length back into the header.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Text;
using JalveVex.Framework.Drawing;

namespace JalveVex.Framework.Export
{
	/// <summary>
	/// Writes a one-frame SWF (version 6) file: shapes, bitmaps and texts, each placed at the next
	/// depth with the current transform. Coordinates are twips of internal units (FlashVector).
	/// </summary>
	public class FlashWriter
	{
		private BinaryWriter writer;
		/// <summary>
		/// Stream position of the signature, kept so EndDocument can patch the file length.
		/// </summary>
		private long start;
		private ushort nextId = 1;
		/// <summary>
		/// Depth of the last placed character; Place increments it before writing, so the first
		/// object sits at depth 1.
		/// </summary>
		private ushort depth = 0;
		private Matrix transform = new Matrix();
		//the place of the clip depth of every clip placed in the current group
		private ArrayList clips = new ArrayList();
		/// <summary>
		/// Each entry is a two-element array: the saved transform clone and the parent's clip list.
		/// </summary>
		private Stack groups = new Stack();
		private Hashtable fonts = new Hashtable();

		public FlashWriter( BinaryWriter writer )
		{
			this.writer = writer;
		}

		//header with the frame size of the size in pixels
		public void StartDocument( Vector size )
		{
			writer.Flush();
			// Flush first so the base stream position counts every byte already written;
			// EndDocument seeks back to start + 4 to patch the length.
			start = writer.BaseStream.Position;
			writer.Write( Encoding.ASCII.GetBytes( "FWS" ) );
			writer.Write( (byte)6 );
			writer.Write( (uint)0 );
			BitArrayList rect = new BitArrayList();
			// Frame size in twips from pixels: 800 by 600 becomes a rect of 0..16000 by 0..12000.
			AddRect( rect, 0, (long)Math.Round( size.X * 20 ), 0, (long)Math.Round( size.Y * 20 ) );
			writer.Write( ToBytes( rect ) );
			// Frame rate as 8.8 fixed point, giving 12 frames a second, then a frame count of 1.
			writer.Write( (ushort)( 12 << 8 ) );
			writer.Write( (ushort)1 );
			// Tag 9 sets the background colour to white.
			Tag( 9, new byte[] { 255, 255, 255 } );
		}

		//ends the frame and the file, and writes the file length into the header
		public void EndDocument()
		{
			CloseClips();
			Tag( 1, new byte[ 0 ] );
			Tag( 0, new byte[ 0 ] );
			writer.Flush();
			long end = writer.BaseStream.Position;
			writer.BaseStream.Position = start + 4;
			// The length counts the whole file from the signature on; a document that starts at 0
			// and ends at 1500 gets 1500.
			writer.Write( (uint)( end - start ) );
			writer.Flush();
			writer.BaseStream.Position = end;
		}

		public void BeginGroup()
		{
			// The transform is cloned because Transform changes the instance in place; the clip
			// list is swapped so that EndGroup closes only this group's clips.
			groups.Push( new object[] { transform.Clone(), clips } );
			clips = new ArrayList();
		}

		public void EndGroup()
		{
			CloseClips();
			object[] group = (object[])groups.Pop();
			transform = (Matrix)group[ 0 ];
			clips = (ArrayList)group[ 1 ];
		}

		public void Transform( Matrix m )
		{
			// Prepending makes m act on coordinates before the transform already in place, as a
			// child transform nested inside its parent.
			transform.Multiply( m, MatrixOrder.Prepend );
		}

		//a rectangle placed as a clip layer over what is placed after it in the group
		public void Clip( VectorRectangle rectangle )
		{
			GraphicsPath path = new GraphicsPath();
			path.AddRectangle( (RectangleF)rectangle.GetPositiveRectangle() );
			ushort id = DefineShape( rectangle.GetPositiveRectangle(), new EmptyStroke(), new SolidFill( Color.Black ), new FlashPath( path ) );
			// The stored file place lets CloseClips write the final clip depth.
			clips.Add( Place( id, new Matrix(), true ) );
		}

		public ushort DefineShape( Stroke stroke, FlashPath path )
		{
			return DefineShape( PathBounds( path, StrokeWidth( stroke ) ), LineStyle( stroke ), null, path );
		}

		public ushort DefineShape( VectorRectangle bounds, Stroke stroke, Fill fill, FlashPath path )
		{
			FlashVector topLeft = new FlashVector( bounds.TopLeft );
			FlashVector bottomRight = new FlashVector( bounds.BottomRight );
			// Bounds grow by half the line width on every side: a 45-twip stroke adds 22 twips,
			// because the division is on integers.
			long half = StrokeWidth( stroke ) / 2;
			long[] twips = { topLeft.X - half, bottomRight.X + half, topLeft.Y - half, bottomRight.Y + half };
			return DefineShape( twips, LineStyle( stroke ), FillStyle( fill, twips ), path );
		}

		//the image as a lossless bitmap, in a rectangle shape of the given place and size
		public ushort DrawImage( Image image, Vector position, Vector size )
		{
			Bitmap bitmap = new Bitmap( image );
			ushort bitmapId = nextId++;
			MemoryStream body = new MemoryStream();
			BinaryWriter w = new BinaryWriter( body );
			w.Write( bitmapId );
			w.Write( (byte)5 );
			w.Write( (ushort)bitmap.Width );
			w.Write( (ushort)bitmap.Height );
			byte[] pixels = new byte[ bitmap.Width * bitmap.Height * 4 ];
			for ( int y = 0, i = 0; y < bitmap.Height; y++ )
				for ( int x = 0; x < bitmap.Width; x++, i += 4 )
				{
					Color c = bitmap.GetPixel( x, y );
					pixels[ i ] = c.A;
					// Colour channels are premultiplied by alpha: R 200 with A 128 stores 200 *
					// 128 / 255 = 100.
					pixels[ i + 1 ] = (byte)( c.R * c.A / 255 );
					pixels[ i + 2 ] = (byte)( c.G * c.A / 255 );
					pixels[ i + 3 ] = (byte)( c.B * c.A / 255 );
				}
			w.Write( Zlib( pixels ) );
			Tag( 36, body.ToArray() );

			FlashVector topLeft = new FlashVector( position );
			FlashVector bottomRight = new FlashVector( position + size );
			// Maps bitmap pixels onto the destination in twips: a 100-pixel-wide image over 2000
			// twips gets an x scale of 20, with the translation at the top left corner.
			Matrix m = new Matrix( (float)( bottomRight.X - topLeft.X ) / bitmap.Width, 0, 0,
				(float)( bottomRight.Y - topLeft.Y ) / bitmap.Height, topLeft.X, topLeft.Y );
			bitmap.Dispose();
			BitArrayList matrix = new BitArrayList();
			AddMatrix( matrix, m );
			MemoryStream fill = new MemoryStream();
			// 0x41 is a clipped bitmap fill; it is followed by the bitmap id and the bitmap
			// matrix.
			fill.WriteByte( 0x41 );
			fill.Write( BitConverter.GetBytes( bitmapId ), 0, 2 );
			byte[] matrixBytes = ToBytes( matrix );
			fill.Write( matrixBytes, 0, matrixBytes.Length );

			GraphicsPath path = new GraphicsPath();
			path.AddRectangle( new RectangleF( (float)position.X, (float)position.Y, (float)size.X, (float)size.Y ) );
			return DefineShape( new long[] { topLeft.X, bottomRight.X, topLeft.Y, bottomRight.Y }, null, fill.ToArray(), new FlashPath( path ) );
		}

		//an edit text of a device font
		public ushort DrawText( VectorRectangle rect, string text, Font font, Color color, StringAlignment alignment )
		{
			ushort fontId = DefineFont( font.Name );
			ushort id = nextId++;
			MemoryStream body = new MemoryStream();
			BinaryWriter w = new BinaryWriter( body );
			w.Write( id );
			FlashVector topLeft = new FlashVector( rect.TopLeft );
			FlashVector bottomRight = new FlashVector( rect.BottomRight );
			BitArrayList bounds = new BitArrayList();
			//Flash draws an edit text 2 pixels (40 twips) inside each edge of its bounds
			AddRect( bounds, topLeft.X - 40, bottomRight.X + 40, topLeft.Y - 40, bottomRight.Y + 40 );
			w.Write( ToBytes( bounds ) );
			//has text, word wrap, multiline, read only, has text colour, has font; has layout, no select
			w.Write( (byte)0xED );
			w.Write( (byte)0x30 );
			w.Write( fontId );
			// Font height in twips, from points at 96 pixels an inch: 12 points gives 12 * 20 * 96
			// / 72 = 320.
			w.Write( (ushort)Math.Round( font.SizeInPoints * 20 * 96 / 72 ) );
			w.Write( RGBA( color ) );
			w.Write( (byte)( alignment == StringAlignment.Near ? 0 : alignment == StringAlignment.Far ? 1 : 2 ) );
			w.Write( new byte[ 8 ] );
			w.Write( (byte)0 );
			// The initial text is written as UTF-8 and ended by a zero byte. DrawText only defines
			// the edit text; showing it takes a PlaceObject2 call with the returned id.
			w.Write( Encoding.UTF8.GetBytes( text ) );
			w.Write( (byte)0 );
			Tag( 37, body.ToArray() );
			return id;
		}

		public void PlaceObject2( ushort id )
		{
			Place( id, new Matrix(), false );
		}

		public void PlaceObject2( ushort id, Matrix m )
		{
			Place( id, m, false );
		}

		//places the character at the next depth; returns the place of its clip depth
		private long Place( ushort id, Matrix m, bool clip )
		{
			// m is prepended to a clone, so placing never changes the current transform.
			Matrix placement = transform.Clone();
			placement.Multiply( m, MatrixOrder.Prepend );
			float[] e = placement.Elements;
			BitArrayList matrix = new BitArrayList();
			AddMatrix( matrix, new Matrix( e[ 0 ], e[ 1 ], e[ 2 ], e[ 3 ],
				(float)( e[ 4 ] * FlashVector.TwipsPerUnit ), (float)( e[ 5 ] * FlashVector.TwipsPerUnit ) ) );
			MemoryStream body = new MemoryStream();
			BinaryWriter w = new BinaryWriter( body );
			//has character, has matrix, has clip depth
			w.Write( (byte)( clip ? 0x46 : 0x06 ) );
			w.Write( ++depth );
			w.Write( id );
			w.Write( ToBytes( matrix ) );
			long clipPlace = body.Position;
			if ( clip )
				w.Write( depth );
			long tagStart = Tag( 26, body.ToArray() );
			// File position of the clip depth: the tag start, plus the 2- or 6-byte header that
			// Tag picks by the same length test, plus the offset in the body. A tag at 1000 with a
			// 12-byte body and the depth at offset 10 gives 1012.
			return tagStart + ( body.Length < 0x3F ? 2 : 6 ) + clipPlace;
		}

		//a clip covers everything placed after it up to the end of its group
		private void CloseClips()
		{
			writer.Flush();
			long end = writer.BaseStream.Position;
			foreach ( long place in clips )
			{
				writer.BaseStream.Position = place;
				// Each clip masks every depth up to the last placed one: a clip at depth 3
				// followed by objects at depths 4 to 7 gets clip depth 7.
				writer.Write( depth );
				writer.Flush();
			}
			// Seeks back so that writing continues at the end; this needs a seekable stream.
			writer.BaseStream.Position = end;
			clips.Clear();
		}

		private ushort DefineFont( string name )
		{
			// Returns the cached id, so each font name is defined once per writer.
			if ( fonts.Contains( name ) )
				return (ushort)fonts[ name ];
			ushort id = nextId++;
			MemoryStream body = new MemoryStream();
			BinaryWriter w = new BinaryWriter( body );
			byte[] nameBytes = Encoding.UTF8.GetBytes( name );
			w.Write( id );
			//wide codes, no glyphs: a device font
			w.Write( (byte)0x04 );
			w.Write( (byte)0 );
			w.Write( (byte)nameBytes.Length );
			w.Write( nameBytes );
			w.Write( (ushort)0 );
			w.Write( (ushort)0 );
			Tag( 48, body.ToArray() );
			fonts[ name ] = id;
			return id;
		}

		//DefineShape3: the bounds, one optional fill style, one optional line style and the path
		private ushort DefineShape( long[] twips, byte[] lineStyle, byte[] fillStyle, FlashPath path )
		{
			ushort id = nextId++;
			MemoryStream body = new MemoryStream();
			BinaryWriter w = new BinaryWriter( body );
			w.Write( id );
			BitArrayList bounds = new BitArrayList();
			AddRect( bounds, twips[ 0 ], twips[ 1 ], twips[ 2 ], twips[ 3 ] );
			w.Write( ToBytes( bounds ) );
			w.Write( (byte)( fillStyle == null ? 0 : 1 ) );
			if ( fillStyle != null )
				w.Write( fillStyle );
			w.Write( (byte)( lineStyle == null ? 0 : 1 ) );
			if ( lineStyle != null )
				w.Write( lineStyle );

			// One index bit is enough for style 1, so each bit count is 1 when that style exists
			// and 0 otherwise.
			int fillBits = fillStyle == null ? 0 : 1;
			int lineBits = lineStyle == null ? 0 : 1;
			BitArrayList records = new BitArrayList();
			records.Add( Bits( fillBits, 4 ) );
			records.Add( Bits( lineBits, 4 ) );
			//the fill lies right of a clockwise path (fill style 1), left of another (fill style 0)
			bool right = SignedArea( path ) >= 0;
			bool first = true;
			int length = path.PathLength;
			for ( int i = 0; i < length; i++ )
			{
				FlashPathPoint p = path.Get( i );
				// The first record always sets the styles. If the path begins with an edge instead
				// of a move, the record moves to (0, 0) and the same point is then also drawn as
				// an edge.
				if ( p.Type == FlashPointType.MovePoint || first )
				{
					FlashVector to = p.Type == FlashPointType.MovePoint ? p.Point : FlashVector.Empty;
					records.Add( false, false, first && lineBits == 1, first && fillBits == 1 && right,
						first && fillBits == 1 && !right, true );
					int n = SignedBits( to.X, to.Y );
					records.Add( Bits( n, 5 ) );
					records.Add( Bits( to.X, n ) );
					records.Add( Bits( to.Y, n ) );
					if ( first && fillBits == 1 )
						records.Add( true );
					if ( first && lineBits == 1 )
						records.Add( true );
					first = false;
					if ( p.Type == FlashPointType.MovePoint )
						continue;
				}
				if ( p.Type == FlashPointType.LinePoint )
				{
					// The edge stores its bit count minus 2 in 4 bits, so fields are at least 2
					// bits wide; a delta of (3, -1) needs 3 bits.
					int n = Math.Max( 2, SignedBits( p.Point.X, p.Point.Y ) );
					records.Add( true, true );
					records.Add( Bits( n - 2, 4 ) );
					records.Add( true );
					records.Add( Bits( p.Point.X, n ) );
					records.Add( Bits( p.Point.Y, n ) );
				}
				else
				{
					// A Bezier point is a control offset followed by an anchor offset, so the two
					// are read together and i skips past the anchor.
					FlashVector anchor = path.Get( ++i ).Point;
					int n = Math.Max( 2, SignedBits( p.Point.X, p.Point.Y, anchor.X, anchor.Y ) );
					records.Add( true, false );
					records.Add( Bits( n - 2, 4 ) );
					records.Add( Bits( p.Point.X, n ) );
					records.Add( Bits( p.Point.Y, n ) );
					records.Add( Bits( anchor.X, n ) );
					records.Add( Bits( anchor.Y, n ) );
				}
			}
			// Six zero bits end the shape records.
			records.Add( new bool[ 6 ] );
			w.Write( ToBytes( records ) );
			Tag( 32, body.ToArray() );
			return id;
		}

		//the absolute points of the path: moves are absolute, the rest relative
		private static ArrayList AbsolutePoints( FlashPath path )
		{
			ArrayList points = new ArrayList();
			FlashVector position = FlashVector.Empty;
			for ( int i = 0; i < path.PathLength; i++ )
			{
				FlashPathPoint p = path.Get( i );
				position = p.Type == FlashPointType.MovePoint ? p.Point : position + p.Point;
				points.Add( position );
			}
			return points;
		}

		private static double SignedArea( FlashPath path )
		{
			// Shoelace sum over the absolute points, with the last point joined to the first;
			// Bezier control points count as corners. With y pointing down, (0,0), (10,0),
			// (10,10), (0,10) gives 200, positive for a turn that looks clockwise.
			ArrayList points = AbsolutePoints( path );
			double area = 0;
			for ( int i = 0; i < points.Count; i++ )
			{
				FlashVector a = (FlashVector)points[ i ];
				FlashVector b = (FlashVector)points[ ( i + 1 ) % points.Count ];
				area += (double)a.X * b.Y - (double)b.X * a.Y;
			}
			return area;
		}

		private static long[] PathBounds( FlashPath path, long width )
		{
			// Starts inverted so the first point sets every side; an empty path leaves min above
			// max and gets a rect of all zeros.
			long[] result = { long.MaxValue, long.MinValue, long.MaxValue, long.MinValue };
			foreach ( FlashVector p in AbsolutePoints( path ) )
			{
				result[ 0 ] = Math.Min( result[ 0 ], p.X - width / 2 );
				result[ 1 ] = Math.Max( result[ 1 ], p.X + width / 2 );
				result[ 2 ] = Math.Min( result[ 2 ], p.Y - width / 2 );
				result[ 3 ] = Math.Max( result[ 3 ], p.Y + width / 2 );
			}
			return result[ 0 ] > result[ 1 ] ? new long[ 4 ] : result;
		}

		private static long StrokeWidth( Stroke stroke )
		{
			SimpleStroke simple = stroke as SimpleStroke;
			return simple == null ? 0 : (long)Math.Round( simple.Width * FlashVector.TwipsPerUnit );
		}

		private static byte[] LineStyle( Stroke stroke )
		{
			SimpleStroke simple = stroke as SimpleStroke;
			if ( simple == null )
				return null;
			byte[] result = new byte[ 6 ];
			// The width is in twips as 16 bits and is at least 1, so a stroke that rounds to 0
			// twips gets width 1; the colour follows as RGBA.
			BitConverter.GetBytes( (ushort)Math.Max( 1, StrokeWidth( stroke ) ) ).CopyTo( result, 0 );
			RGBA( simple.Color ).CopyTo( result, 2 );
			return result;
		}

		private static byte[] FillStyle( Fill fill, long[] twips )
		{
			if ( fill == null )
				return null;
			MemoryStream result = new MemoryStream();
			LinearGradientFill gradient = fill as LinearGradientFill;
			if ( gradient == null )
			{
				result.WriteByte( 0x00 );
				result.Write( RGBA( fill.GetReplaceColor() ), 0, 4 );
				return result.ToArray();
			}
			//the gradient square (-16384..16384) turned by the angle over the bounds
			double a = gradient.Angle * Math.PI / 180;
			double w = twips[ 1 ] - twips[ 0 ], h = twips[ 3 ] - twips[ 2 ];
			// Scales the 32768-twip gradient square to the bounds' extent along the gradient
			// direction. Bounds of 2000 by 1000 give s = 2000 / 32768 at 0 degrees and about 1000
			// / 32768 at 90; the Max keeps s above zero for empty bounds.
			double s = Math.Max( 1, Math.Abs( w * Math.Cos( a ) ) + Math.Abs( h * Math.Sin( a ) ) ) / 32768;
			BitArrayList matrix = new BitArrayList();
			AddMatrix( matrix, new Matrix( (float)( s * Math.Cos( a ) ), (float)( s * Math.Sin( a ) ),
				(float)( -s * Math.Sin( a ) ), (float)( s * Math.Cos( a ) ),
				( twips[ 0 ] + twips[ 1 ] ) / 2f, ( twips[ 2 ] + twips[ 3 ] ) / 2f ) );
			result.WriteByte( 0x10 );
			byte[] matrixBytes = ToBytes( matrix );
			result.Write( matrixBytes, 0, matrixBytes.Length );
			result.WriteByte( 2 );
			result.WriteByte( 0 );
			result.Write( RGBA( gradient.Color1 ), 0, 4 );
			result.WriteByte( 255 );
			result.Write( RGBA( gradient.Color2 ), 0, 4 );
			return result.ToArray();
		}

		private static byte[] RGBA( Color color )
		{
			return new byte[] { color.R, color.G, color.B, color.A };
		}

		//writes a tag with a short or long header; returns where it starts
		private long Tag( int code, byte[] body )
		{
			writer.Flush();
			long place = writer.BaseStream.Position;
			// The short header packs code and length into 16 bits when the body is under 63 bytes,
			// so code 26 with 12 bytes writes 26 << 6 | 12 = 1676. Otherwise 63 marks a 32-bit
			// length that follows. Tag 36 always takes the long form.
			if ( body.Length < 0x3F && code != 36 )
				writer.Write( (ushort)( ( code << 6 ) | body.Length ) );
			else
			{
				writer.Write( (ushort)( ( code << 6 ) | 0x3F ) );
				writer.Write( (uint)body.Length );
			}
			writer.Write( body );
			return place;
		}

		private static byte[] Zlib( byte[] data )
		{
			MemoryStream result = new MemoryStream();
			result.WriteByte( 0x78 );
			result.WriteByte( 0x9C );
			// leaveOpen keeps result usable; disposing the deflate stream writes out all
			// compressed data before the checksum is added after it.
			using ( DeflateStream deflate = new DeflateStream( result, CompressionMode.Compress, true ) )
				deflate.Write( data, 0, data.Length );
			// Adler-32 of the uncompressed data, stored big-endian: bytes 1 and 2 give a = 4, b =
			// 6 and checksum 0x00060004.
			uint a = 1, b = 0;
			foreach ( byte d in data )
			{
				a = ( a + d ) % 65521;
				b = ( b + a ) % 65521;
			}
			uint adler = ( b << 16 ) | a;
			result.Write( new byte[] { (byte)( adler >> 24 ), (byte)( adler >> 16 ), (byte)( adler >> 8 ), (byte)adler }, 0, 4 );
			return result.ToArray();
		}

		//bit fields, most significant bit first
		private static bool[] Bits( long value, int count )
		{
			bool[] bits = new bool[ count ];
			// Two's complement comes from the arithmetic shift: Bits(-3, 4) is 1101 and Bits(5, 4)
			// is 0101.
			for ( int i = 0; i < count; i++ )
				bits[ i ] = ( ( value >> ( count - 1 - i ) ) & 1 ) != 0;
			return bits;
		}

		//the number of bits that holds every value as a signed field
		private static int SignedBits( params long[] values )
		{
			// Finds the smallest n, at least 1, that puts every value in -2^(n-1) .. 2^(n-1) - 1:
			// 5 needs 4 bits (-8..7) and 0 needs 1.
			int n = 1;
			foreach ( long v in values )
				while ( v >= ( 1L << ( n - 1 ) ) || v < -( 1L << ( n - 1 ) ) )
					n++;
			return n;
		}

		private static void AddRect( BitArrayList list, long xmin, long xmax, long ymin, long ymax )
		{
			int n = SignedBits( xmin, xmax, ymin, ymax );
			list.Add( Bits( n, 5 ) );
			list.Add( Bits( xmin, n ) );
			list.Add( Bits( xmax, n ) );
			list.Add( Bits( ymin, n ) );
			list.Add( Bits( ymax, n ) );
		}

		//a matrix with scale and rotation in 16.16 fixed point, translation in twips
		private static void AddMatrix( BitArrayList list, Matrix m )
		{
			float[] e = m.Elements;
			long[] fixedValues = new long[ 4 ];
			for ( int i = 0; i < 4; i++ )
				fixedValues[ i ] = (long)Math.Round( e[ i ] * 65536.0 );
			long tx = (long)Math.Round( e[ 4 ] ), ty = (long)Math.Round( e[ 5 ] );
			// Elements are m11, m12, m21, m22, dx, dy. m11 and m22 form the scale pair and m12 and
			// m21 the rotate-skew pair; both pairs are always written, even for an identity
			// matrix.
			int n = SignedBits( fixedValues[ 0 ], fixedValues[ 3 ] );
			list.Add( true );
			list.Add( Bits( n, 5 ) );
			list.Add( Bits( fixedValues[ 0 ], n ) );
			list.Add( Bits( fixedValues[ 3 ], n ) );
			n = SignedBits( fixedValues[ 1 ], fixedValues[ 2 ] );
			list.Add( true );
			list.Add( Bits( n, 5 ) );
			list.Add( Bits( fixedValues[ 1 ], n ) );
			list.Add( Bits( fixedValues[ 2 ], n ) );
			n = SignedBits( tx, ty );
			list.Add( Bits( n, 5 ) );
			list.Add( Bits( tx, n ) );
			list.Add( Bits( ty, n ) );
		}

		//the merged groups as bytes, the first bit in the highest place of the first byte
		private static byte[] ToBytes( BitArrayList list )
		{
			BitArray bits = list.Merge();
			// Output bit i comes from merged index Length - 1 - i, so the merged array is read
			// from its top index down. A 10-bit list gives 2 bytes, with the last 6 bits zero.
			byte[] result = new byte[ ( bits.Length + 7 ) / 8 ];
			for ( int i = 0; i < bits.Length; i++ )
				if ( bits[ bits.Length - 1 - i ] )
					result[ i / 8 ] |= (byte)( 0x80 >> ( i % 8 ) );
			return result;
		}
	}
}
