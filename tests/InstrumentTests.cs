using System;
using System.Drawing;
using System.IO;
using System.Xml;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Serialization;
using JalveVex.Instrumentation.Model;
using Xunit;
using Style = JalveVex.Instrumentation.Styles.Style;

namespace JalveVex.Tests
{
	public class InstrumentTests
	{
		static double Px(double value)
		{
			return value * 300 / 96;
		}

		static Style GetStyle(string name, Fill fill, Stroke stroke)
		{
			Style result = new Style();
			result.Name = name;
			result.Fill = fill;
			result.Stroke = stroke;
			return result;
		}

		// The tree that MainForm.CreateIndicatorWidget builds: a 256 x 64 px slider control.
		public static Instrument SliderInstrument()
		{
			Instrument instrument = new Instrument();
			Frame frame = new Frame();
			Guide guide = new Guide();
			JalveVex.Instrumentation.Model.Scale scale = new JalveVex.Instrumentation.Model.Scale();
			NumericLabels labels = new NumericLabels();
			Ticks ticks = new Ticks();
			Slider slider = new Slider();
			Needle inactiveZone = new Needle(), activeZone = new Needle(), externalPointer = new Needle(), internalPointer = new Needle();
			JalveVex.Instrumentation.Model.Label label = new JalveVex.Instrumentation.Model.Label();
			slider.Elements.AddRange(new Element[] { inactiveZone, activeZone, externalPointer, internalPointer });
			scale.Elements.AddRange(new Element[] { labels, ticks, slider });
			guide.Elements.Add(scale);
			instrument.Elements.AddRange(new Element[] { frame, guide, label });
			instrument.Name = "Instrument";
			instrument.Styles.Add(GetStyle("Default", new SolidFill(Color.White), new SimpleStroke(LineStyle.Solid, Color.Black, 1)));
			instrument.Styles.Add(GetStyle("LabelsStyle", null, null));
			instrument.Styles.Add(GetStyle("ActiveStyle", new LinearGradientFill(Color.Red, Color.Maroon, 90), null));
			instrument.Styles.Add(GetStyle("InactiveStyle", new LinearGradientFill(Color.Gainsboro, Color.DarkGray, 270), null));
			instrument.Styles.Add(GetStyle("SliderStyle1", new LinearGradientFill(Color.DarkGray, Color.Gainsboro, 210), null));
			instrument.Styles.Add(GetStyle("SliderStyle1Hot", new LinearGradientFill(Color.DarkGray, Color.Gainsboro, 210), new SimpleStroke(LineStyle.Solid, Color.CornflowerBlue, 1)));
			instrument.Styles.Add(GetStyle("Led", new SolidFill(Color.DarkGreen), null));
			instrument.Styles.Add(GetStyle("LedPressed", new SolidFill(Color.Lime), null));
			frame.Name = "Frame";
			frame.BevelStyle = BevelStyle.Dent;
			frame.Expressions.Add(new ExpressionBinding("Center", "Instrument.Size / 2"));
			frame.Expressions.Add(new ExpressionBinding("Size", "Instrument.Size"));
			guide.Name = "Guide";
			guide.StartPoint = new Vector(16, 32).ConvertUnits(Unit.Pixel, Unit.InternalUnit);
			guide.EndPoint = new Vector(240, 32).ConvertUnits(Unit.Pixel, Unit.InternalUnit);
			guide.Style = "Default";
			slider.Name = "Slider";
			scale.Name = "Scale";
			labels.Name = "NumericLabels";
			labels.Distance = Px(-24);
			labels.Font = new FontDescriptor("Microsoft Sans Serif", 7f);
			labels.Style = "LabelsStyle";
			labels.TextRotationMode = TextRotationMode.Align;
			ticks.Name = "Ticks";
			ticks.Distance = Px(-19);
			ticks.Length = Px(5);
			ticks.SubLength = Px(3);
			ticks.SubTicksPosition = SubTicksPosition.Internal;
			inactiveZone.Name = "InactiveZone";
			inactiveZone.StartWidth = inactiveZone.EndWidth = Px(4);
			inactiveZone.Style = "InactiveStyle";
			inactiveZone.Active = false;
			inactiveZone.Expressions.Add(new ExpressionBinding("EndPoint", "r(Maximum, 0)"));
			inactiveZone.Expressions.Add(new ExpressionBinding("StartPoint", "Center"));
			activeZone.Name = "ActiveZone";
			activeZone.StartWidth = activeZone.EndWidth = Px(4);
			activeZone.Style = "ActiveStyle";
			activeZone.Active = false;
			activeZone.Expressions.Add(new ExpressionBinding("EndPoint", "r(0)"));
			activeZone.Expressions.Add(new ExpressionBinding("StartPoint", "r(Minimum, 0)"));
			externalPointer.Name = "ExternalPointer";
			externalPointer.EndWidth = 0;
			externalPointer.NeedlePoints.Add(new NeedlePoint(0.8, Px(16)));
			externalPointer.Expressions.Add(new ExpressionBinding("StartPoint", "r(7.08px)"));
			externalPointer.Expressions.Add(new ExpressionBinding("EndPoint", "r(-16px)"));
			externalPointer.Expressions.Add(new ExpressionBinding("Style", "if(Hot, \"SliderStyle1Hot\", \"SliderStyle1\")"));
			internalPointer.Name = "InternalPointer";
			internalPointer.EndWidth = internalPointer.StartWidth = Px(8);
			internalPointer.Expressions.Add(new ExpressionBinding("StartPoint", "r(2.67px)"));
			internalPointer.Expressions.Add(new ExpressionBinding("EndPoint", "r(-7.21px)"));
			internalPointer.Expressions.Add(new ExpressionBinding("Style", "if (Pressed, \"LedPressed\", \"Led\")"));
			label.Name = "Label";
			label.Size = new Vector(256, 22).ConvertUnits(Unit.Pixel, Unit.InternalUnit);
			label.Center = new Vector(128, 52).ConvertUnits(Unit.Pixel, Unit.InternalUnit);
			label.Text = "Level";
			label.Fill = new SolidFill(Color.Black);
			return instrument;
		}

		static Vector Pixel(double x, double y)
		{
			return new Vector(Px(x), Px(y));
		}

		static bool IsWhite(Color c)
		{
			return c.R > 240 && c.G > 240 && c.B > 240;
		}

		[Fact]
		public void ImageShowsFrameTicksAndPointerAtValue()
		{
			Instrument instrument = SliderInstrument();
			Slider slider = (Slider)instrument.GetByName("Slider");
			slider.Value = 40;
			Bitmap image = instrument.CreateImage(96);
			Assert.Equal(new Size(256, 64), image.Size);
			Assert.False(IsWhite(image.GetPixel(0, 30)));
			Assert.False(IsWhite(image.GetPixel(16, 16)));
			Assert.Equal(Color.FromArgb(255, 0, 100, 0), image.GetPixel(106, 32));
			Assert.False(IsWhite(image.GetPixel(106, 22)));
			Assert.True(image.GetPixel(60, 32).R > 150 && image.GetPixel(60, 32).G < 50);
			Assert.True(IsWhite(image.GetPixel(195, 22)));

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

			instrument.MouseDown(Pixel(200, 32));
			instrument.MouseMove(Pixel(220, 32));
			Assert.Equal(40, slider.Value);
			instrument.MouseUp(Pixel(220, 32));

			instrument.MouseMove(Pixel(106, 22));
			Assert.True(slider.Hot);
			instrument.MouseDown(Pixel(106, 22));
			Assert.True(slider.Pressed);
			instrument.MouseMove(Pixel(16 + 224 * 0.63, 40));
			Assert.Equal(65, slider.Value);
			Assert.Equal(1, changes);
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
			Assert.Equal(Pixel(128, 32 + 7.08), (Vector)Expression.Evaluate("r(7.08px)", pointer));
			Assert.Equal(Pixel(240, 30), (Vector)Expression.Evaluate("r(Maximum, -2px)", pointer));
			Assert.Equal(Pixel(128, 32), (Vector)Expression.Evaluate("Instrument.Size / 2", pointer));
			Assert.Equal("b", Expression.Evaluate("if(Hot, \"a\", \"b\")", pointer));
			Assert.Equal(5.0, Expression.Evaluate("1 + 2 * 3 - 4 / (1 + 1)", pointer));
			Assert.Equal(slider.Center, Expression.Evaluate("Center", pointer));
			ExpressionException e = Assert.Throws<ExpressionException>(() => Expression.Evaluate("Foo + 1", pointer));
			Assert.Contains("Foo", e.Message);
			Assert.Throws<ExpressionException>(() => Expression.Evaluate("(1 + 2", pointer));
			Assert.Throws<ExpressionException>(() => Expression.Evaluate("r(1, 2, 3)", pointer));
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
			Assert.Equal("if(Hot, \"SliderStyle1Hot\", \"SliderStyle1\")", read.GetByName("ExternalPointer").Expressions[2].Expression);
			Assert.Null(read.Styles[1].Fill);
			Bitmap a = instrument.CreateImage(96), b = read.CreateImage(96);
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
			byte[] bytes = swf.ToArray();
			Assert.Equal("FWS", System.Text.Encoding.ASCII.GetString(bytes, 0, 3));
			Assert.Equal(bytes.Length, BitConverter.ToInt32(bytes, 4));
		}
	}
}
