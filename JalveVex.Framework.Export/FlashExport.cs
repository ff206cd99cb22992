/*
 * A single lazily created instance handles SWF export. GetGraphicStream wraps the target stream in
 * a BinaryWriter, keeps that writer for Flush, and passes it with the size to a FlashStream.
 */
using System.IO; 
using JalveVex.Framework.Drawing;
using System.Windows.Forms;

namespace JalveVex.Framework.Export
{
    public class FlashExport : Export
	{
		private static Export instance = null;
		public static Export Instance
		{
			get
			{
				if (instance == null) {instance = new FlashExport();}
				return instance;
			}
		}

		private FlashExport()	{}

        BinaryWriter binaryWriter = null;

		public override void Flush()
		{
			// Call GetGraphicStream before Flush, because the writer is null until then.
			binaryWriter.Flush();
		}

		public override string Filter
		{
			get {return "Flash files (*.swf)|*.swf|All files (*.*)|*.*";}
		}
		public override string ToString()
		{
			return "SWF - Macromedia Flash 6.0";
		}

		public override UserControl GetOptionsDialog()
		{
			return (null);
		}

		public override  GraphicStream GetGraphicStream(Stream stream, Vector size)
		{
			binaryWriter = new BinaryWriter(stream);
			return (new FlashStream(binaryWriter, size));
		}


	}
}
