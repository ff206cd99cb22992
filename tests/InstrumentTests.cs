/*
 * Checks the slider instrument that the IMK manager's main form builds. The tests render it to
 * bitmaps and probe pixels, drive it with mouse events, evaluate element expressions, and save it
 * to .imk, SVG and SWF. SliderInstrument is also used by IMKManagerTests. Positions are written in
 * 96-dpi pixels and turned into internal units by Px, which multiplies by 300/96, so 96 px becomes
 * 300 units.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using IMKManager;
using System.Xml;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Serialization;
using JalveVex.Instrumentation.Model;
using Xunit;
using JalveVex.Instrumentation.Windows.Forms;

namespace JalveVex.Tests
{
	public class InstrumentTests
	{
		static double Px(double value)
		{
			return value * 300 / 96;
		}

		// The instrument that MainForm.CreateIndicatorWidget builds: a 256 x 64 px slider control.
		public static Instrument SliderInstrument()
		{
			MethodInfo create = typeof(MainForm).GetMethod("CreateIndicatorWidget", BindingFlags.NonPublic | BindingFlags.Instance);
			Instrument instrument = ((IndicatorWidget)create.Invoke(new MainForm(), null)).Instrument;
			// 256 x 64 px becomes 800 x 200 internal units.
			instrument.Size = new Vector(256, 64).ConvertUnits(Unit.Pixel, Unit.InternalUnit);
			((JalveVex.Instrumentation.Model.Label)instrument.GetByName("Label")).Text = "Level";
			return instrument;
		}

		static Vector Pixel(double x, double y)
		{
			return new Vector(Px(x), Px(y));
		}

		internal static bool IsWhite(Color c)
		{
			// The tolerance lets antialiased, nearly white pixels still count as background.
			return c.R > 240 && c.G > 240 && c.B > 240;
		}

		[Fact]
		public void ImageShowsFrameTicksAndPointerAtValue()
		{
			Instrument instrument = SliderInstrument();
			Slider slider = (Slider)instrument.GetByName("Slider");
			slider.Value = 40;
			Bitmap image = instrument.CreateImage(96);
			// Rendering at 96 dpi gives one image pixel per px, so the probes use px coordinates
			// directly.
			Assert.Equal(new Size(256, 64), image.Size);
			Assert.False(IsWhite(image.GetPixel(0, 30)));
			Assert.False(IsWhite(image.GetPixel(16, 16)));
			Assert.Equal(Color.FromArgb(255, 0, 100, 0), image.GetPixel(106, 32));
			Assert.False(IsWhite(image.GetPixel(106, 22)));
			Assert.True(image.GetPixel(60, 32).R > 150 && image.GetPixel(60, 32).G < 50);
			Assert.True(IsWhite(image.GetPixel(195, 22)));

			// The pointer's x follows 16 + 224 * Value / 100, so 40 puts it at 105.6 and 80 at
			// 195.2, and the two probes at x 106 and x 195 swap between drawn and white.
			slider.Value = 80;
			image = instrument.CreateImage(96);
			Assert.False(IsWhite(image.GetPixel(195, 22)));
			Assert.True(IsWhite(image.GetPixel(106, 22)));
		}

		[Fact]
		public void DragSetsValueInStepsAndRaisesValueChanged()
		{
			Instrument instrument = SliderInstrument();
			Slider slider = (Slider)instrument.GetByName("Slider");
			slider.Value = 40;
			slider.Step = 5;
			int changes = 0;
			slider.ValueChanged += (sender, args) => changes++;

			// The press at x 200 is away from the pointer at 105.6, so the drag that follows must
			// leave the value at 40.
			instrument.MouseDown(Pixel(200, 32));
			instrument.MouseMove(Pixel(220, 32));
			Assert.Equal(40, slider.Value);
			instrument.MouseUp(Pixel(220, 32));

			instrument.MouseMove(Pixel(106, 22));
			Assert.True(slider.Hot);
			instrument.MouseDown(Pixel(106, 22));
			Assert.True(slider.Pressed);
			// 16 + 224 * 0.63 puts the mouse at 63 percent of the track, and with Step 5 the value
			// snaps to 65, which raises ValueChanged once.
			instrument.MouseMove(Pixel(16 + 224 * 0.63, 40));
			Assert.Equal(65, slider.Value);
			Assert.Equal(1, changes);
			// Dragging past the track end clamps to 100, and that is the second change counted.
			instrument.MouseMove(Pixel(300, 40));
			Assert.Equal(100, slider.Value);
			instrument.MouseUp(Pixel(300, 40));
			Assert.False(slider.Pressed);
			instrument.MouseMove(Pixel(10, 60));
			Assert.False(slider.Hot);
			Assert.Equal(2, changes);
		}

		[Fact]
		public void ExpressionsEvaluateAndReportErrors()
		{
			Instrument instrument = SliderInstrument();
			Slider slider = (Slider)instrument.GetByName("Slider");
			slider.Value = 50;
			Element pointer = instrument.GetByName("ExternalPointer");
			// For a value of 50, r(7.08px) is expected at x 16 + 224 * 0.5 = 128 px and 7.08 px
			// below the line at y 32. r(Maximum, -2px) is expected at x 16 + 224 = 240 and y 30.
			Assert.Equal(Pixel(128, 32 + 7.08), (Vector)Expression.Evaluate("r(7.08px)", pointer));
			Assert.Equal(Pixel(240, 30), (Vector)Expression.Evaluate("r(Maximum, -2px)", pointer));
			Assert.Equal(Pixel(128, 32), (Vector)Expression.Evaluate("Instrument.Size / 2", pointer));
			// Hot is false because no mouse has moved over the slider, so the else branch is
			// taken.
			Assert.Equal("b", Expression.Evaluate("if(Hot, \"a\", \"b\")", pointer));
			Assert.Equal(5.0, Expression.Evaluate("1 + 2 * 3 - 4 / (1 + 1)", pointer));
			Assert.Equal(slider.Center, Expression.Evaluate("Center", pointer));
			ExpressionException e = Assert.Throws<ExpressionException>(() => Expression.Evaluate("Foo + 1", pointer));
			Assert.Contains("Foo", e.Message);
			Assert.Throws<ExpressionException>(() => Expression.Evaluate("(1 + 2", pointer));
			Assert.Throws<ExpressionException>(() => Expression.Evaluate("r(1, 2, 3)", pointer));
			// A string bound to a width is accepted when it is added and only fails once rendering
			// evaluates it.
			pointer.Expressions.Add(new ExpressionBinding("StartWidth", "\"wide\""));
			Assert.Throws<ExpressionException>(() => instrument.CreateImage(96));
		}

		[Fact]
		public void GetByNameSearchesTheWholeTree()
		{
			Instrument instrument = SliderInstrument();
			Assert.Same(instrument, instrument.GetByName("Instrument"));
			Assert.IsType<Needle>(instrument.GetByName("InternalPointer"));
			Assert.Null(instrument.GetByName("Missing"));
			Assert.Same(instrument.GetByName("Scale"), ((Slider)instrument.GetByName("Slider")).Scale);
		}

		[Fact]
		public void ImkRoundTripDrawsTheSame()
		{
			Instrument instrument = SliderInstrument();
			((Slider)instrument.GetByName("Slider")).Value = 70;
			string file = Path.GetTempFileName();
			XSerializationManager.Write(instrument, file);
			Instrument read = (Instrument)XSerializationManager.Read(file);
			Assert.Equal(70, ((Slider)read.GetByName("Slider")).Value);
			Assert.Equal(instrument.Styles.Count, read.Styles.Count);
			// The third binding of ExternalPointer must survive the round trip as the exact
			// expression text, and a null Fill must stay null.
			Assert.Equal("if(Hot, \"SliderStyle1Hot\", \"SliderStyle1\")", read.GetByName("ExternalPointer").Expressions[2].Expression);
			Assert.Null(read.GetStyle("LabelsStyle").Fill);
			Bitmap a = instrument.CreateImage(96), b = read.CreateImage(96);
			// Every pixel of the two renderings must match, so any property lost in writing or
			// reading that affects drawing fails here.
			for (int x = 0; x < a.Width; x++)
				for (int y = 0; y < a.Height; y++)
					Assert.Equal(a.GetPixel(x, y), b.GetPixel(x, y));
		}

		[Fact]
		public void SaveAsImageWritesSvgAndSwf()
		{
			Instrument instrument = SliderInstrument();
			MemoryStream svg = new MemoryStream();
			instrument.SaveAsImage(svg, PictureFormat.Svg);
			XmlDocument doc = new XmlDocument();
			doc.Load(new MemoryStream(svg.ToArray()));
			Assert.Equal("256", doc.DocumentElement.GetAttribute("width"));
			Assert.Equal(4, doc.GetElementsByTagName("polygon").Count);
			Assert.Contains("Level", doc.DocumentElement.InnerText);

			MemoryStream swf = new MemoryStream();
			instrument.SaveAsImage(swf, PictureFormat.Swf);
			long[] frame;
			var tags = ExportTests.Tags(swf.ToArray(), out frame);
			// SWF sizes are in twips, 20 per pixel, so the frame runs 0 to 5120 by 0 to 1280.
			Assert.Equal(new long[] { 0, 256 * 20, 0, 64 * 20 }, frame);
			// Tag code 0 is the SWF End tag, so it has to come last.
			Assert.Equal(0, tags[tags.Count - 1].Key);
		}
	}
}
