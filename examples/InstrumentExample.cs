using System;
using System.Drawing.Imaging;
using System.IO;
using JalveVex.Framework.Serialization;
using JalveVex.Instrumentation.Model;

namespace Examples
{
	/// <summary>
	/// Reads an .imk instrument and writes it beside itself as .png (96 dpi), .svg and .swf.
	/// </summary>
	public class InstrumentExample
	{
		public static void Run(string fileName)
		{
			Instrument instrument = (Instrument)XSerializationManager.Read(fileName);
			string name = Path.ChangeExtension(fileName, null);
			instrument.CreateImage(96).Save(name + ".png", ImageFormat.Png);
			using (FileStream svg = new FileStream(name + ".svg", FileMode.Create))
			{
				instrument.SaveAsImage(svg, PictureFormat.Svg);
			}
			using (FileStream swf = new FileStream(name + ".swf", FileMode.Create))
			{
				instrument.SaveAsImage(swf, PictureFormat.Swf);
			}
			Console.WriteLine(instrument.Name + ": " + name + ".png, .svg, .swf");
		}
	}
}
