/*
 * Tests the widget producer by running the web folder's Default.aspx in a separate ASP.NET
 * application domain and sending query strings that pick an output format and set element
 * properties. The first request creates one shared host, and every later test reuses it. Each
 * request keeps its response body and content type in memory. The tests then decode PNG, SVG and
 * XML answers, or the JPEG data URI in rendered HTML, and check pixels or parsed values.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Xml;
using JalveVex.Framework.Serialization;
using JalveVex.Instrumentation.Model;
using JalveVex.Instrumentation.Web;
using Xunit;

namespace JalveVex.Tests
{
	// Runs pages of web/ in a real ASP.NET runtime, in its own application domain.
	public class WebHost : MarshalByRefObject
	{
		/// <summary>
		/// Keeps the response in memory so tests can read it, since the base worker request is
		/// given TextWriter.Null for output.
		/// </summary>
		class Request : SimpleWorkerRequest
		{
			public MemoryStream Body = new MemoryStream();
			public string ContentType;
			/// <summary>
			/// Set when the runtime finishes the request, which can happen after ProcessRequest has
			/// returned.
			/// </summary>
			public ManualResetEvent Ended = new ManualResetEvent(false);

			public Request(string page, string query) : base(page, query, TextWriter.Null)
			{
			}

			public override void SendResponseFromMemory(byte[] data, int length)
			{
				Body.Write(data, 0, length);
			}

			public override void SendKnownResponseHeader(int index, string value)
			{
				// The content type can arrive as a known header index or by name, so both paths
				// store it.
				if (index == HeaderContentType)
					ContentType = value;
			}

			public override void SendUnknownResponseHeader(string name, string value)
			{
				if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase))
					ContentType = value;
			}

			public override void EndOfRequest()
			{
				Ended.Set();
			}
		}

		public byte[] Get(string page, string query, out string contentType)
		{
			Request request = new Request(page, query);
			HttpRuntime.ProcessRequest(request);
			// Waits at most 60 seconds; after a timeout, whatever body and type have arrived so
			// far are returned.
			request.Ended.WaitOne(60000);
			contentType = request.ContentType;
			return request.Body.ToArray();
		}

		// A page that holds a producer with no instrument set.
		public byte[] GetEmpty(string query, out string contentType)
		{
			Request request = new Request("Default.aspx", query);
			// Runs a page built in code directly in this domain instead of through HttpRuntime, so
			// no instrument is ever assigned to the producer.
			HttpContext context = new HttpContext(request);
			Page page = new Page();
			page.Controls.Add(new WidgetProducer());
			try
			{
				page.ProcessRequest(context);
			}
			catch (ThreadAbortException)
			{
				// ResetAbort cancels the abort raised while the page runs, so the method can still
				// flush and read the response.
				Thread.ResetAbort();
			}
			// Flushing pushes buffered output through SendResponseFromMemory into Body.
			context.Response.Flush();
			contentType = context.Response.ContentType;
			return request.Body.ToArray();
		}
	}

	public class WidgetProducerTests
	{
		/// <summary>
		/// Static and created lazily, so all tests share one application domain and one site.
		/// </summary>
		static WebHost host;

		static byte[] Get(string query, out string contentType)
		{
			if (host == null)
			{
				string web = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../web"));
				// The new domain loads WebHost from the site's bin folder, so the test assembly is
				// copied there first, overwriting any older copy.
				File.Copy(typeof(WebHost).Assembly.Location, Path.Combine(web, "bin", "JalveVex.Tests.dll"), true);
				host = (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", web);
			}
			return host.Get("Default.aspx", query, out contentType);
		}

		static Bitmap Png(string query)
		{
			string contentType;
			byte[] body = Get("format=png&" + query, out contentType);
			Assert.StartsWith("image/png", contentType);
			return new Bitmap(new MemoryStream(body));
		}

		[Fact]
		public void PngShowsTheValueAndTheTrialMark()
		{
			Bitmap image = Png("Slider.Value=40");
			Assert.Equal(new Size(256, 64), image.Size);
			// Checks that a strongly red pixel appears where the value 40 is drawn.
			Assert.True(image.GetPixel(60, 32).R > 150 && image.GetPixel(60, 32).G < 50);
			Assert.True(InstrumentTests.IsWhite(image.GetPixel(195, 22)));
			int magenta = 0;
			for (int x = 80; x < 176; x++)
				for (int y = 16; y < 48; y++)
				{
					Color c = image.GetPixel(x, y);
					// Counts a pixel as magenta when both R and B exceed G by more than 60; over
					// 20 such pixels in the band count as a mark.
					if (c.R > c.G + 60 && c.B > c.G + 60)
						magenta++;
				}
			Assert.True(magenta > 20);
		}

		[Fact]
		public void UnknownElementsPropertiesAndValuesAreIgnored()
		{
			// Covers an unknown element, an unknown property and an unparsable value; the image
			// must still render without the red drawn for 40.
			Bitmap image = Png("Nobody.Value=3&Slider.Nothing=1&Slider.Value=abc");
			Assert.False(InstrumentTests.IsWhite(image.GetPixel(16, 22)));
			Assert.False(image.GetPixel(60, 32).R > 150 && image.GetPixel(60, 32).G < 50);
		}

		[Fact]
		public void SvgAndXmlAnswerWithTheirTypes()
		{
			string contentType;
			XmlDocument svg = new XmlDocument();
			svg.Load(new MemoryStream(Get("format=svg", out contentType)));
			Assert.StartsWith("image/svg+xml", contentType);
			Assert.Equal("svg", svg.DocumentElement.LocalName);

			byte[] xml = Get("format=xml&Slider.Value=70", out contentType);
			Assert.StartsWith("application/xml", contentType);
			XmlDocument document = new XmlDocument();
			document.Load(new MemoryStream(xml));
			// Reads the XML back through the serializer so the assertion can check Slider.Value as
			// a number.
			Instrument instrument = (Instrument)XSerializationManager.Read(new StringReader(document.OuterXml));
			Assert.Equal(70, ((Slider)instrument.GetByName("Slider")).Value);

			// a producer with no instrument set answers with an empty one
			host.GetEmpty("format=svg", out contentType);
			Assert.StartsWith("image/svg+xml", contentType);
		}

		[Fact]
		public void RenderedProducerCarriesItsImageInThePage()
		{
			WidgetProducer producer = new WidgetProducer();
			producer.InstrumentData = "";
			StringWriter html = new StringWriter();
			producer.RenderControl(new HtmlTextWriter(html));
			// Group 1 holds only the base64 payload after the data URI prefix.
			string src = Regex.Match(html.ToString(), "src=\"data:image/jpeg;base64,([^\"]+)\"").Groups[1].Value;
			using (Bitmap image = new Bitmap(new MemoryStream(Convert.FromBase64String(src))))
				Assert.True(image.Width > 0);
		}
	}
}
