/*
 * Exercises the SVG and Flash exporters by drawing a few shapes into memory and reading the output
 * back. For SWF, Tags checks the header and splits the file into tag codes and bodies, and
 * BitReader unpacks the bit-packed rectangles and matrices inside them. The SVG output is loaded
 * as XML and queried by namespace. The FlashPath checks add up the relative path records to see
 * where curves and closing sides end, and a last check covers the bit order that
 * BitArrayList.Merge produces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Xml;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Export;
using Xunit;

namespace JalveVex.Tests
{
	public class ExportTests
	{
		// Reads bit fields of a SWF body, most significant bit first.
		class BitReader
		{
			/// <summary>
			/// Bit is an absolute bit position in data that advances with every read.
			/// </summary>
			byte[] data;
			public int Bit;
			/// <summary>
			/// The offset is given in bytes and kept as bits.
			/// </summary>
			public BitReader(byte[] data, int offset) { this.data = data; Bit = offset * 8; }
			/// <summary>
			/// Reads n bits, most significant first. For example, with data[0] = 0xA0, U(3) gives
			/// binary 101, which is 5.
			/// </summary>
			public long U(int n) { long v = 0; for (int i = 0; i < n; i++, Bit++) v = (v << 1) | (uint)((data[Bit / 8] >> (7 - Bit % 8)) & 1); return v; }
			/// <summary>
			/// Two's complement: for n = 4, a raw value of 14 (1110) has its top bit set, so it
			/// becomes 14 - 16 = -2.
			/// </summary>
			public long S(int n) { long v = U(n); return n > 0 && (v >> (n - 1)) == 1 ? v - (1L << n) : v; }
			/// <summary>
			/// A SWF rectangle is a 5-bit field width n followed by four signed n-bit values: xmin,
			/// xmax, ymin, ymax.
			/// </summary>
			public long[] Rect() { int n = (int)U(5); return new[] { S(n), S(n), S(n), S(n) }; }
		}

		internal static List<KeyValuePair<int, byte[]>> Tags(byte[] swf, out long[] frame)
		{
			// "FWS" marks an uncompressed SWF. Bytes 4 to 7 hold the whole file's length,
			// little-endian.
			Assert.Equal("FWS", System.Text.Encoding.ASCII.GetString(swf, 0, 3));
			Assert.Equal(swf.Length, BitConverter.ToInt32(swf, 4));
			// The frame rectangle starts at byte 8, after the 3 signature bytes, the version byte
			// and the 4-byte length.
			BitReader bits = new BitReader(swf, 8);
			frame = bits.Rect();
			// Round up to the next byte, then skip the 2-byte frame rate and 2-byte frame count.
			// For n = 15 the rectangle takes 65 bits, ending at bit 129; that gives byte 17, so p
			// = 21.
			int p = (bits.Bit + 7) / 8 + 4;
			List<KeyValuePair<int, byte[]>> tags = new List<KeyValuePair<int, byte[]>>();
			while (p < swf.Length)
			{
				// The upper 10 bits of the header are the tag code and the lower 6 bits its
				// length. A length of 0x3F means a 32-bit length follows. For example, 0x0040 is
				// code 1 with length 0.
				int header = BitConverter.ToUInt16(swf, p);
				int length = header & 0x3F;
				p += 2;
				if (length == 0x3F)
				{
					length = BitConverter.ToInt32(swf, p);
					p += 4;
				}
				byte[] body = new byte[length];
				Array.Copy(swf, p, body, 0, length);
				tags.Add(new KeyValuePair<int, byte[]>(header >> 6, body));
				// Stops at the end of the file; the last tag read is End (code 0).
				p += length;
			}
			return tags;
		}

		[Fact]
		public void FlashExportWritesShapesPlacedAtGrowingDepths()
		{
			MemoryStream ms = new MemoryStream();
			GraphicStream stream = FlashExport.Instance.GetGraphicStream(ms, new Vector(100, 50));
			stream.FillRectangle(new SolidFill(Color.Red), new VectorRectangle(0, 0, 150, 75));
			stream.DrawLine(new SimpleStroke(LineStyle.Solid, Color.Black, 0), new[] { new Vector(50, 25), new Vector(100, 50) });
			stream.DrawText("Text", new Font("Arial", 8), new SolidFill(Color.Black), new VectorRectangle(30, 15, 150, 60), ContentAlignment.TopLeft);
			stream.DrawText("Up", new Font("Arial", 8), new SolidFill(Color.Black), new Vector(150, 150), 90);
			stream.Flush();

			long[] frame;
			List<KeyValuePair<int, byte[]>> tags = Tags(ms.ToArray(), out frame);
			// Twenty twips per pixel: the 100×50 size gives a 2000×1000 frame.
			Assert.Equal(new long[] { 0, 2000, 0, 1000 }, frame);
			List<long[]> bounds = new List<long[]>();
			List<int> depths = new List<int>();
			List<long[]> rotations = new List<long[]>();
			foreach (KeyValuePair<int, byte[]> tag in tags)
			{
				// Code 32 is DefineShape3 and code 37 is DefineEditText. Skipping 2 bytes passes
				// the character id that comes before the bounds.
				if (tag.Key == 32 || tag.Key == 37)
					bounds.Add(new BitReader(tag.Value, 2).Rect());
				if (tag.Key == 26)
				{
					// In PlaceObject2 the depth follows the 1-byte flags. The matrix starts at
					// byte 5, after the 2-byte character id.
					depths.Add(BitConverter.ToUInt16(tag.Value, 1));
					BitReader matrix = new BitReader(tag.Value, 5);
					// The matrix is read as a scale flag and an n-bit scale pair, then a rotate
					// flag and an n-bit rotate/skew pair. The scale pair is read past, not
					// checked.
					matrix.U(1);
					int n = (int)matrix.U(5);
					matrix.S(n); matrix.S(n); matrix.U(1);
					n = (int)matrix.U(5);
					rotations.Add(new[] { matrix.S(n), matrix.S(n) });
				}
			}
			// Each drawing unit becomes 6.4 twips here: the 150×75 rectangle becomes 960×480, and
			// the line from (50,25) to (100,50) spans 320 to 640 by 160 to 320. Even with width 0
			// the line's bounds are exact.
			Assert.Equal(new long[] { 0, 960, 0, 480 }, bounds[0]);
			Assert.Equal(new long[] { 320, 640, 160, 320 }, bounds[1]);
			// an edit text's bounds reach the 40 twips that Flash leaves inside each edge
			Assert.Equal(new long[] { 152, 1192, 56, 520 }, bounds[2]);
			// Each drawing call is placed at the next depth, 1 to 4 in drawing order.
			Assert.Equal(new[] { 1, 2, 3, 4 }, depths);
			// the text drawn at 90 degrees is placed rotated about its centre
			Assert.Equal(new long[] { 65536, -65536 }, rotations[3]);
			// The file ends with ShowFrame (code 1) and then End (code 0).
			Assert.Equal(1, tags[tags.Count - 2].Key);
			Assert.Equal(0, tags[tags.Count - 1].Key);
		}

		[Fact]
		public void SvgExportWritesShapesInViewBox()
		{
			MemoryStream ms = new MemoryStream();
			GraphicStream stream = SVGExport.Instance.GetGraphicStream(ms, new Vector(96, 48));
			stream.FillPolygon(new SolidFill(Color.Red), new[] { new Vector(0, 0), new Vector(300, 0), new Vector(150, 150) }, FillMode.Winding);
			stream.BeginGroup();
			Matrix m = new Matrix();
			m.Translate(10, 20);
			stream.Transform(m);
			stream.DrawRectangle(new SimpleStroke(LineStyle.Dash, Color.Blue, 2), new VectorRectangle(10, 10, 50, 40));
			stream.EndGroup();
			stream.FillEllipse(new LinearGradientFill(Color.White, Color.Black, 90), new VectorRectangle(0, 0, 100, 50));
			stream.DrawText("Größe Привет", new Font("Arial", 8), new SolidFill(Color.Black), new Vector(50, 50), 0);
			stream.Flush();

			XmlDocument doc = new XmlDocument();
			doc.Load(new MemoryStream(ms.ToArray()));
			XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("s", "http://www.w3.org/2000/svg");
			XmlElement svg = doc.DocumentElement;
			// The width attribute carries the requested 96, while the viewBox here is 0 0 300 150.
			Assert.Equal("0 0 300 150", svg.GetAttribute("viewBox"));
			Assert.Equal("96", svg.GetAttribute("width"));
			XmlElement polygon = (XmlElement)svg.SelectSingleNode("s:polygon", ns);
			Assert.Equal("0 0 300 0 150 150", polygon.GetAttribute("points"));
			Assert.Equal("#ff0000", polygon.GetAttribute("fill"));
			XmlElement rect = (XmlElement)svg.SelectSingleNode("s:g/s:rect", ns);
			// The translation is written on the group as an SVG matrix, and the rectangle inherits
			// it.
			Assert.Equal("matrix(1 0 0 1 10 20)", ((XmlElement)rect.ParentNode).GetAttribute("transform"));
			Assert.Equal("#0000ff", rect.GetAttribute("stroke"));
			// A rectangle that is only stroked is written with fill "none".
			Assert.Equal("none", rect.GetAttribute("fill"));
			Assert.Equal("50", rect.GetAttribute("width"));
			XmlElement ellipse = (XmlElement)svg.SelectSingleNode("s:ellipse", ns);
			// The fill reads "url(#id)". Substring(5) drops "url(#" and TrimEnd drops ")", so
			// "url(#g1)" becomes "g1".
			string id = ellipse.GetAttribute("fill").Substring(5).TrimEnd(')');
			XmlElement gradient = (XmlElement)svg.SelectSingleNode("s:linearGradient[@id='" + id + "']", ns);
			// The gradient's last stop carries the end colour, black.
			Assert.Equal("#000000", ((XmlElement)gradient.LastChild).GetAttribute("stop-color"));
			// Non-ASCII text comes through the XML unchanged.
			Assert.Equal("Größe Привет", svg.SelectSingleNode("s:text", ns).InnerText);
		}

		[Fact]
		public void FlashPathApproximatesCubicBezierWithQuadraticRecords()
		{
			GraphicsPath circle = new GraphicsPath();
			// The circle of radius 100 is centred at (100,100). Path records after the first are
			// offsets, so adding them up gives each absolute position. One drawing unit is 6.4
			// FlashVector units, so the radius becomes 640, and on-curve points must stay within
			// 630 to 650.
			circle.AddEllipse(0, 0, 200, 200);
			FlashPath path = new FlashPath(circle);
			Assert.Equal(FlashPointType.MovePoint, path.Get(0).Type);
			FlashVector position = path.Get(0).Point;
			FlashVector center = new FlashVector(new Vector(100, 100));
			int curves = 0;
			for (int i = 1; i < path.PathLength; i++)
			{
				if (path.Get(i).Type == FlashPointType.Bezier)
				{
					position += path.Get(i).Point;
					// A quadratic control point lies off the circle, so it is allowed the wider
					// range of 600 to 740.
					Assert.InRange(position.Distance(center), 600, 740);
					position += path.Get(++i).Point;
					curves++;
				}
				else
					position += path.Get(i).Point;
				Assert.InRange(position.Distance(center), 630, 650);
			}
			// At least 16 curves means each of the ellipse's four cubic arcs is split into at
			// least four quadratics.
			Assert.True(curves >= 16);
			// The path ends where the ellipse starts, at (200,100).
			Assert.Equal(new FlashVector(new Vector(200, 100)), position);
			// a curve that starts straight down: one quadratic record for each quarter of it
			GraphicsPath down = new GraphicsPath();
			down.AddBezier(0, 0, 0, 200, 50, 200, 200, 200);
			Assert.Equal(1 + 4, new FlashPath(down).RecordsLength);
		}

		[Fact]
		public void FlashPathClosesNearlyClosedPathAndRefusesPathWithoutMove()
		{
			FlashPointType[] types = { FlashPointType.MovePoint, FlashPointType.LinePoint, FlashPointType.LinePoint, FlashPointType.LinePoint };
			// The last point, (0.5,0.5), is 3.2 units from the start after scaling. A fifth record
			// is added that goes back to the start, rounded to (-3,-3). The open path ending at
			// (50,50) keeps its 4 records.
			FlashPath nearly = new FlashPath(new[] { new Vector(0, 0), new Vector(100, 0), new Vector(100, 100), new Vector(0.5, 0.5) }, types);
			Assert.Equal(5, nearly.PathLength);
			Assert.Equal(new FlashVector(-3, -3), nearly.Get(4).Point);
			FlashPath open = new FlashPath(new[] { new Vector(0, 0), new Vector(100, 0), new Vector(100, 100), new Vector(50, 50) }, types);
			Assert.Equal(4, open.PathLength);
			// an open line, then a rectangle: the rectangle's closing side ends at its own start
			GraphicsPath figures = new GraphicsPath();
			figures.AddLine(0, 0, 100, 0);
			figures.AddRectangle(new RectangleF(200, 200, 100, 100));
			FlashPath closed = new FlashPath(figures);
			// A move record sets the position outright; every other record is added to it.
			FlashVector position = FlashVector.Empty;
			for (int i = 0; i < closed.PathLength; i++)
				position = closed.Get(i).Type == FlashPointType.MovePoint ? closed.Get(i).Point : position + closed.Get(i).Point;
			Assert.Equal(new FlashVector(new Vector(200, 200)), position);
			// A path whose first point is not a move point raises ArgumentException.
			Assert.Throws<ArgumentException>(() => new FlashPath(new[] { new Vector(0, 0), new Vector(1, 1) },
				new[] { FlashPointType.LinePoint, FlashPointType.LinePoint }));
		}

		[Fact]
		public void BitArrayListMergePutsFirstGroupHighest()
		{
			BitArrayList list = new BitArrayList();
			list.Add(true, false, true);
			list.Add(false, true);
			// The merged list is 5 bits long, and the first group added ends at the highest
			// indices. For example, merged[4] and merged[2] are the first group's first and last
			// bits, both true, and merged[0] is the second group's last bit.
			BitArray merged = list.Merge();
			Assert.Equal(5, merged.Length);
			bool[] expected = { true, false, true, false, true };
			for (int i = 0; i < 5; i++)
				Assert.Equal(expected[4 - i], merged[i]);
		}
	}
}
