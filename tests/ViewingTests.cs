/*
 * Exercises the document views (one page, a multi-page grid, continued pages and a single element)
 * inside a ViewFrame sized 640 x 480, using the sample document from
 * ViewingExample.CreateDocument. The tests check page-number ranges, origin clamping and zoom
 * modes, find and bookmark navigation, and the ToView and ToElement mapping between element and
 * view coordinates. They also check the clip that pages receive and the tools, scroll bars and
 * rulers tied to the view. Each test gets a new document and frame, so tests that insert pages do
 * not affect the others.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Examples;
using JalveVex.Framework;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Model;
using JalveVex.Framework.Model.ToolAreas;
using JalveVex.Framework.Model.Viewing;
using JalveVex.Framework.Model.Windows.Forms;
using Xunit;
using Document = Examples.ViewingExample.Document;
using Page = Examples.ViewingExample.Page;

namespace JalveVex.Tests
{
	public class ViewingTests
	{
		Document document = ViewingExample.CreateDocument();
		ViewFrame frame = new ViewFrame();

		public ViewingTests()
		{
			frame.Size = new Size(640, 480);
		}

		Vector PageSize
		{
			get { return ((Page)document.Pages[0]).PageSize; }
		}

		IDocumentElement Element(int page, int index)
		{
			return (IDocumentElement)((Page)document.Pages[page]).Elements[index];
		}

		// A group that maps its children's points through a matrix.
		class Transformed : ITransformElement, ICompositeElement
		{
			ICompositeElement parent;
			Matrix matrix;
			public Transformed(ICompositeElement parent, Matrix matrix) { this.parent = parent; this.matrix = matrix; }
			public ICompositeElement Parent { get { return parent; } }
			/// <summary>
			/// A new empty list is returned on each call, so the group adds no children and only
			/// contributes its matrix to the chain between the page and the point.
			/// </summary>
			public IList Elements { get { return new ArrayList(); } }
			public VectorRectangle GetBoundedBox() { return VectorRectangle.Empty; }
			public JalveVex.Framework.IElement GetElementAt(Vector point) { return null; }
			public void Paint(PaintArguments args) { }
			public Vector TransformFromElement(Vector point) { return Apply(matrix, point); }
			/// <summary>
			/// The inverse is taken on a clone because Invert changes the matrix in place, and the
			/// stored matrix has to stay the forward mapping.
			/// </summary>
			public Vector TransformToElement(Vector point) { Matrix inverse = matrix.Clone(); inverse.Invert(); return Apply(inverse, point); }
			/// <summary>
			/// Points pass through single-precision PointF, so the round trips below are compared
			/// to two decimals.
			/// </summary>
			static Vector Apply(Matrix m, Vector v) { PointF[] p = { new PointF((float)v.X, (float)v.Y) }; m.TransformPoints(p); return (Vector)p[0]; }
		}

		// A page that is a bookmark itself and keeps the clip it was last painted with.
		class CoverPage : Page, IPage, IDocumentElement
		{
			public VectorRectangle Clip;
			public CoverPage(Vector size) : base(size) { }
			/// <summary>
			/// Because the method is declared with new and IPage is listed again on the class,
			/// calls made through IPage reach this method instead of Page.Paint.
			/// </summary>
			public new void Paint(PaintArguments args) { Clip = args.ClipRectangle; }
			public string Bookmark { get { return "#Cover"; } }
			public string Hyperlink { get { return ""; } }
			public string Tooltip { get { return ""; } }
			public bool FindText(string text, CompareOptions options) { return false; }
		}

		[Fact]
		public void OnePageViewKeepsPageNumberInRangeAndClampsOrigin()
		{
			OnePageView view = new OnePageView(document, frame.Manager);
			frame.View = view;
			Assert.Equal(0, view.PageNumber);
			view.PageNumber = 2;
			Assert.Equal(2, view.PageNumber);
			// The document has three pages, so page 3 is out of range, and the rejected set leaves
			// the page at 2.
			Assert.Throws<IndexOutOfRangeException>(() => view.PageNumber = 3);
			Assert.Equal(2, view.PageNumber);

			Vector client = frame.Manager.ClientSize;
			view.Origin = new Vector(5000, 5000);
			// A large positive origin is clamped so that only minMargin shows above the page. A
			// large negative origin is clamped so the page bottom stops minMargin above the client
			// bottom.
			Assert.Equal(view.minMargin, view.Origin.Y);
			view.Origin = new Vector(-50000, -50000);
			Assert.Equal(client.Height - PageSize.Height - view.minMargin, view.Origin.Y, 6);

			// At 0.1 the page is smaller than the client, so it is centred on both axes instead of
			// clamped.
			view.Zoom = new Zoom(0.1);
			Assert.Equal((client.Width - PageSize.Width * 0.1) / 2, view.Origin.X, 6);
			Assert.Equal((client.Height - PageSize.Height * 0.1) / 2, view.Origin.Y, 6);
		}

		[Fact]
		public void PageWidthAndWholePageZoomFitThePage()
		{
			OnePageView view = new OnePageView(document, frame.Manager);
			frame.View = view;
			Vector client = frame.Manager.ClientSize;
			view.Zoom = new Zoom(ZoomMode.PageWidth, 1);
			// PageWidth fits the client width less two margins. For WholePage the height is the
			// tighter fit here, so its scale is the free height over the page height.
			Assert.Equal((client.Width - 2 * view.minMargin) / PageSize.Width, view.Zoom.Scale, 9);
			view.Zoom = new Zoom(ZoomMode.WholePage, 1);
			Assert.Equal((client.Height - 2 * view.minMargin) / PageSize.Height, view.Zoom.Scale, 9);
		}

		[Fact]
		public void FindFirstAndNextWalkThePages()
		{
			OnePageView view = new OnePageView(document, frame.Manager);
			frame.View = view;
			FindTextArgument args = new FindTextArgument("PAGE", CompareOptions.IgnoreCase, FindDirection.Down);
			Assert.Same(Element(0, 0), view.FindFirst(args));
			// FindNext continues from the last match and turns the view to the page holding that
			// match. After the third page's match nothing is left, so it returns null.
			Assert.Same(Element(1, 0), view.FindNext(args));
			Assert.Equal(1, view.PageNumber);
			Assert.Same(Element(2, 0), view.FindNext(args));
			Assert.Null(view.FindNext(args));
			FindTextArgument up = new FindTextArgument("page", CompareOptions.IgnoreCase, FindDirection.Up);
			Assert.Same(Element(2, 0), view.FindFirst(up));
			Assert.Null(view.FindFirst(new FindTextArgument("absent", CompareOptions.None, FindDirection.Down)));

			// past the last match going down, the way back up starts on the same page
			FindTextArgument e = new FindTextArgument("e", CompareOptions.IgnoreCase, FindDirection.Down);
			view.FindFirst(e);
			while (view.FindNext(e) != null)
			{
			}
			Assert.Same(Element(2, 0), view.FindNext(new FindTextArgument("e", CompareOptions.IgnoreCase, FindDirection.Up)));
			// two matches on one line
			((Page)document.Pages[0]).Add(new ViewingExample.TextElement(new VectorRectangle(1550, 200, 100, 200), "page too"));
			// The added element becomes index 2 of page 0, so the match after the first is found
			// on the same page before any page turn.
			Assert.Same(Element(0, 0), view.FindFirst(args));
			Assert.Same(Element(0, 2), view.FindNext(args));
		}

		[Fact]
		public void HyperlinkFollowsBookmarkAndContentsListIt()
		{
			OnePageView view = new OnePageView(document, frame.Manager);
			frame.View = view;
			// The contents list holds exactly one entry, the bookmarked element 1 of page 0.
			Assert.Equal(new object[] { Element(0, 1) }, view.GetContents().ToArray());
			Assert.Same(Element(0, 1), view.FindBookmark("#Introduction"));

			view.PageNumber = 1;
			frame.Tool = new DocumentViewerTool(frame.Manager, new PanTool(frame.Manager));
			// The link's centre is mapped into view coordinates so the mouse events hit it.
			// Hovering must show the hand cursor, and a click must follow the link back to page 0.
			Vector link = view.ToView(Element(1, 1), Element(1, 1).GetBoundedBox().Center);
			frame.Tool.MouseMove(new MouseArguments(link.X, link.Y, MouseButtons.None, 0));
			Assert.Equal(Cursors.Hand, frame.Tool.GetCursor());
			frame.Tool.MouseDown(new MouseArguments(link.X, link.Y, MouseButtons.Left, 0));
			frame.Tool.MouseUp(new MouseArguments(link.X, link.Y, MouseButtons.Left, 0));
			Assert.Equal(0, view.PageNumber);

			// a page that is a bookmark itself is found only by its own name
			document.Pages.Insert(0, new CoverPage(PageSize));
			Assert.Same(Element(1, 1), view.FindBookmark("#Introduction"));
			Assert.Same(document.Pages[0], view.FindBookmark("#Cover"));
		}

		[Fact]
		public void MultiPageViewLaysOutGridAndHitsPages()
		{
			MultiPageView view = new MultiPageView(document, frame.Manager, 2, 2);
			frame.View = view;
			view.Zoom = new Zoom(0.1);
			Assert.Equal(0, view.PageNumber);
			// ToView of an element's origin gives its page's top-left corner, so the differences
			// measure the grid step: the page width or height at zoom 0.1, plus minMargin.
			Vector first = view.ToView(Element(0, 0), Vector.Empty);
			Vector second = view.ToView(Element(1, 0), Vector.Empty);
			Vector third = view.ToView(Element(2, 0), Vector.Empty);
			Assert.Equal(PageSize.Width * 0.1 + view.minMargin, second.X - first.X, 6);
			Assert.Equal(PageSize.Height * 0.1 + view.minMargin, third.Y - first.Y, 6);
			Vector inThird = view.ToView(Element(2, 0), Element(2, 0).GetBoundedBox().Center);
			Assert.Same(Element(2, 0), view.GetElementAt(inThird));
			view.PageNumber = 2;
			Assert.Equal(2, view.PageNumber);
		}

		[Fact]
		public void MultiPageViewShowsTheGroupOfAnyPage()
		{
			for (int i = 3; i < 18; i++)
				document.Pages.Add(new Page(PageSize));
			MultiPageView view = new MultiPageView(document, frame.Manager, 2, 2);
			frame.View = view;
			// With 18 pages and groups of four, page 4 opens the second group and page 16 the last
			// group, which holds only pages 16 and 17.
			view.PageNumber = 4;
			view.PageNumber = 16;
			Assert.Equal(16, view.PageNumber);
			// the last group is half full; its first page scrolled out of view
			view.Zoom = new Zoom(2);
			// Scrolling far right at zoom 2 leaves only page 17 in view, so the reported page
			// number follows it.
			view.Origin = new Vector(-100000, view.Origin.Y);
			Assert.Equal(17, view.PageNumber);
			// a larger grid still shows the page
			view.HorizontalPageCount = 3;
			view.VerticalPageCount = 3;
			// A 3 x 3 grid makes groups of nine, so the page falls in the group of pages 9 to 17.
			Assert.InRange(view.PageNumber, 9, 17);
			Assert.Equal(-1, new MultiPageView(new Document(), frame.Manager, 2, 2).PageNumber);
		}

		[Fact]
		public void ToElementUndoesToViewUnderNestedTransforms()
		{
			foreach (int page in new[] { 0, 1, 2 })
			{
				JalveVex.Framework.Model.Viewing.View view = page == 0 ? new OnePageView(document, frame.Manager) : page == 1 ? new ContinuedPageView(document, frame.Manager) : new ElementView((Page)document.Pages[2], frame.Manager);
				frame.View = view;
				view.Zoom = new Zoom(0.5);
				Transformed outer = new Transformed((Page)document.Pages[page], new Matrix(2, 0, 0, 2, 0, 0));
				Transformed inner = new Transformed(outer, new Matrix(1, 0, 0, 1, 100, 50));
				// Through the inner group (30, 40) becomes (130, 90), and through the outer group
				// it becomes (260, 180), before the view's own zoom and origin apply. ToElement
				// must undo the whole chain in reverse.
				Vector back = view.ToElement(inner, view.ToView(inner, new Vector(30, 40)));
				Assert.Equal(30, back.X, 2);
				Assert.Equal(40, back.Y, 2);
			}
		}

		[Fact]
		public void PagesAreGivenTheClipInTheirOwnUnits()
		{
			CoverPage cover = new CoverPage(PageSize);
			document.Pages.Insert(0, cover);
			// An empty element at the page origin lets ToView report the page's top-left corner in
			// view coordinates.
			ViewingExample.TextElement corner = cover.Add(new ViewingExample.TextElement(VectorRectangle.Empty, ""));
			VectorRectangle clip = new VectorRectangle(700, 400, 200, 100);
			foreach (DocumentView view in new DocumentView[] { new OnePageView(document, frame.Manager), new MultiPageView(document, frame.Manager, 2, 2), new ContinuedPageView(document, frame.Manager) })
			{
				frame.View = view;
				view.Zoom = new Zoom(0.5);
				Vector origin = view.ToView(corner, Vector.Empty);
				using (Bitmap image = new Bitmap(10, 10))
				using (Graphics graphics = Graphics.FromImage(image))
					view.Paint(new PaintArguments(new GDIPlusStream(graphics), clip));
				// The page must receive the clip shifted to its own corner and divided by the
				// zoom, so at 0.5 the 200 x 100 clip becomes 400 x 200 page units.
				Assert.Equal(new VectorRectangle((clip.Location - origin) / 0.5, clip.Size / 0.5), cover.Clip);
			}
			// a document with no pages paints an empty view
			using (Bitmap image = new Bitmap(10, 10))
			using (Graphics graphics = Graphics.FromImage(image))
				new OnePageView(new Document(), frame.Manager).Paint(new PaintArguments(new GDIPlusStream(graphics), clip));
		}

		[Fact]
		public void ZoomRegionOverPagesWithGapsCentresTheRegion()
		{
			ContinuedPageView view = new ContinuedPageView(document, frame.Manager);
			frame.View = view;
			view.Zoom = new Zoom(0.1);
			// After ZoomRegion the element's bounds are taken again, and their centre must sit at
			// half the client size on both axes, even though the continued view leaves gaps
			// between pages.
			view.ZoomRegion(view.GetElementBounds(Element(2, 0)));
			Vector center = view.GetElementBounds(Element(2, 0)).Center;
			Assert.Equal(frame.Manager.ClientSize.X / 2, center.X, 6);
			Assert.Equal(frame.Manager.ClientSize.Y / 2, center.Y, 6);
		}

		[Fact]
		public void ContinuedViewStacksPagesWithGap()
		{
			ContinuedPageView view = new ContinuedPageView(document, frame.Manager);
			frame.View = view;
			Vector first = view.ToView(Element(0, 0), Vector.Empty);
			Vector second = view.ToView(Element(1, 0), Vector.Empty);
			Assert.Equal(first.X, second.X, 6);
			// The gap between stacked pages makes the step between page tops larger than one page
			// height.
			Assert.True(second.Y - first.Y > PageSize.Height);
			view.PageNumber = 1;
			Assert.Equal(1, view.PageNumber);
			Assert.Same(Element(1, 0), view.GetElementAt(view.ToView(Element(1, 0), Element(1, 0).GetBoundedBox().Center)));
		}

		[Fact]
		public void PanAndDynamicZoomDragsAndScrollBarsFollow()
		{
			OnePageView view = new OnePageView(document, frame.Manager);
			frame.View = view;
			frame.Tool = new PanTool(frame.Manager);
			Vector origin = view.Origin;
			frame.Tool.MouseDown(new MouseArguments(300, 800, MouseButtons.Left, 0));
			frame.Tool.MouseMove(new MouseArguments(300, 600, MouseButtons.Left, 0));
			frame.Tool.MouseUp(new MouseArguments(300, 600, MouseButtons.Left, 0));
			Assert.Equal(origin.Y - 200, view.Origin.Y, 6);

			// The frame's private vertical scroll bar is read by reflection, and its value must
			// match the view's rounded VScrollBarPosition after both the pan and PageDown.
			VScrollBar bar = (VScrollBar)typeof(ViewFrame).GetField("vScrollBar", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frame);
			Assert.Equal((int)Math.Round(view.VScrollBarPosition), bar.Value);
			Assert.True(bar.Value > 0);
			view.PageDown();
			Assert.Equal((int)Math.Round(view.VScrollBarPosition), bar.Value);

			frame.Tool = new DynamicZoomTool(frame.Manager);
			frame.Tool.MouseDown(new MouseArguments(300, 500, MouseButtons.Left, 0));
			frame.Tool.MouseMove(new MouseArguments(300, 400, MouseButtons.Left, 0));
			Assert.Equal(2, view.Zoom.Scale, 9);
		}

		[Fact]
		public void WithRulersShownEveryZoomPaintsTheBoxesAndTheirText()
		{
			OnePageView view = new OnePageView(document, frame.Manager);
			frame.View = view;
			// This is the view area of the frame past the 24-pixel rulers, and each element box is
			// clipped to it before sampling.
			Rectangle viewRectangle = new Rectangle(24, 24, 600, 440);
			foreach (double scale in new double[] { 0.25, 1, 2 })
			{
				view.Zoom = new Zoom(scale);
				// The origin is chosen so that the first element's top lands 20 view units from
				// the view's top at every scale.
				view.Origin = new Vector(view.Origin.X, 20 - Element(0, 0).GetBoundedBox().Y * scale);
				// View bounds are scaled by ScreenDPI / 300 into screen pixels and then offset
				// into the frame bitmap.
				RectangleF box = (RectangleF)(view.GetElementBounds(Element(0, 0)) * (ViewManager.ScreenDPI / 300));
				box.Offset(viewRectangle.Location);
				box.Intersect(viewRectangle);
				using (Bitmap image = new Bitmap(frame.Width, frame.Height))
				{
					frame.DrawToBitmap(image, new Rectangle(Point.Empty, frame.Size));
					// Two inset corners must show the beige fill, and more than 20 non-beige
					// pixels inside the box count as drawn text.
					Assert.Equal(Color.Beige.ToArgb(), image.GetPixel((int)box.Left + 2, (int)box.Top + 2).ToArgb());
					Assert.Equal(Color.Beige.ToArgb(), image.GetPixel((int)box.Right - 3, (int)box.Bottom - 3).ToArgb());
					int text = 0;
					for (int x = (int)box.Left + 2; x < (int)box.Right - 2; x++)
						for (int y = (int)box.Top + 2; y < (int)box.Bottom - 2; y++)
							if (image.GetPixel(x, y).ToArgb() != Color.Beige.ToArgb())
								text++;
					Assert.True(text > 20, "no text at zoom " + scale);
				}
			}
		}

		[Fact]
		public void HorizontalRulerNumbersThePartInViewPastTheOrigin()
		{
			HRuler ruler = new HRuler();
			ruler.Size = new Size(400, 24);
			ruler.Indent = 24;
			// The view spans -3000 to 7000, so the ruler shows a stretch before the origin. Ticks
			// must appear right of the 24-pixel indent, and the indent itself keeps the control
			// colour.
			ruler.ViewLocation = -3000;
			ruler.ViewSize = 10000;
			using (Bitmap image = new Bitmap(400, 24))
			{
				ruler.DrawToBitmap(image, new Rectangle(0, 0, 400, 24));
				int ticks = 0;
				for (int x = 24; x < 400; x++)
					if (image.GetPixel(x, 16).GetBrightness() < 0.3)
						ticks++;
				Assert.True(ticks >= 4);
				Assert.Equal(SystemColors.Control.ToArgb(), image.GetPixel(10, 16).ToArgb());
			}
		}

		[Fact]
		public void ExampleReportsFindNextBeforeFindFirst()
		{
			using (Form form = new Form())
			{
				form.Controls.Add(frame);
				frame.View = new OnePageView(document, frame.Manager);
				typeof(ViewingExample).GetMethod("Find", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { frame, false });
				Assert.Equal("Viewing: Unknown element", form.Text);
			}
		}

		[Fact]
		public void InplaceEditCoversTheElementAndRepaintsItsNewText()
		{
			using (Form form = new Form())
			{
				form.ClientSize = frame.Size;
				form.Controls.Add(frame);
				frame.View = new OnePageView(document, frame.Manager);
				ViewingExample.TextElement element = (ViewingExample.TextElement)Element(2, 1);
				frame.View.EnsureVisible(element);
				ViewingExample.TextEditor editor = new ViewingExample.TextEditor();
				Control box = editor.CreateControl(element, frame);
				// The editor box height is the element's view height converted to screen pixels by
				// ScreenDPI / 300 and truncated.
				Assert.Equal((int)(frame.View.GetElementBounds(element).Height * ViewManager.ScreenDPI / 300), box.Height);
				form.Show();
				// DoEvents handles the paints from showing the form before the handler is
				// attached, so only paints after the edit are counted.
				Application.DoEvents();
				int paints = 0;
				frame.Paint += (s, e) => paints++;
				box.Text = "Edited";
				editor.EndEdit(element, box);
				Application.DoEvents();
				Assert.Equal("Edited", element.Text);
				Assert.True(paints > 0);
			}
		}
	}
}
