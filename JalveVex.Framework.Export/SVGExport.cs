/*
 * Keeps one shared SVG exporter that wraps a caller's stream in a UTF-8 XML writer, keeps that
 * writer for Flush, and passes it to an SVGStream built from the given size.
 */
using System.IO;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.Text;

using JalveVex.Framework;
using JalveVex.Framework.Drawing;

namespace JalveVex.Framework.Export
{
	public class SVGExport : Export
	{
		static Export instance = null;

		System.Xml.XmlTextWriter xmlWriter = null;


		private SVGExport()
		{
		}


		public static Export Instance
		{
			get
			{
				if(instance==null)
				{
					instance = new SVGExport();
				}
				return instance;
			}
		}


		public override void Flush()
		{
			// GetGraphicStream must run first to set xmlWriter, and each call replaces it, so only
			// the latest stream is flushed.
			xmlWriter.Flush();
		}


		public override string Filter
		{
			get{ return "SVG files (*.svg)|*.svg|All files (*.*)|*.*";}
		}

		public override string ToString()
		{
			return "SVG - Scalable Vector Graphics";
		}

		public override System.Windows.Forms.UserControl GetOptionsDialog()
		{
			return null;
		}


		// создаёт потоковый чертёж
		public override GraphicStream GetGraphicStream(Stream stream, Vector size)
		{
			xmlWriter = new System.Xml.XmlTextWriter(stream, Encoding.UTF8);

			// The rectangle runs from the empty vector to size times Unit.Pixel.K, while the
			// unscaled size is passed separately.
			return new SVGStream(xmlWriter, size, new VectorRectangle(Vector.Empty, size*Unit.Pixel.K));
		}
	}
}
