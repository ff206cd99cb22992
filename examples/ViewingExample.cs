/*
 * Builds a small in-memory document and shows it in a ViewFrame, whose menus swap the view, tool,
 * zoom and ruler unit at run time. Document holds Pages and raises Invalidated. Each Page lists
 * TextElements, hit-tests them and paints them. TextElement exposes its bookmark, hyperlink and
 * tooltip through IDocumentElement and matches text for finding. EditableText names TextEditor in
 * its Editor attribute for in-place editing: CreateControl builds a text box, and EndEdit writes
 * the text back and invalidates the frame's manager.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using JalveVex.Framework;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Model;
using JalveVex.Framework.Model.Design;
using JalveVex.Framework.Model.ToolAreas;
using JalveVex.Framework.Model.Viewing;
using JalveVex.Framework.Model.Windows.Forms;

namespace Examples
{
	/// <summary>
	/// A ViewFrame over a three-page document, with menus for the views, tools, zoom, paging,
	/// finding, contents, in-place editing and the rulers' unit.
	/// </summary>
	public class ViewingExample
	{
		/// <summary>
		/// Pages is returned as the list itself, which is how CreateDocument adds pages.
		/// </summary>
		public class Document : IDocument
		{
			private ArrayList pages = new ArrayList();

			public IList Pages
			{
				get { return pages; }
			}

			public event PageInvalidateEventHandler Invalidated;

			/// <summary>
			/// The event is raised only when a handler is attached.
			/// </summary>
			public void OnInvalidated(PageInvalidateEventArgs args)
			{
				if (Invalidated != null)
					Invalidated(this, args);
			}
		}

		/// <summary>
		/// A page is the top of its element tree, so Parent is always null.
		/// </summary>
		public class Page : IPage, ICompositeElement, JalveVex.Framework.Model.Design.IElement
		{
			private Vector size;
			private ArrayList elements = new ArrayList();

			public Page(Vector size)
			{
				this.size = size;
			}

			public Vector PageSize
			{
				get { return size; }
			}

			public IList Elements
			{
				get { return elements; }
			}

			public ICompositeElement Parent
			{
				get { return null; }
			}

			/// <summary>
			/// Sets the back reference before storing the element. The element is returned so
			/// callers can set fields such as Bookmark on it in one expression.
			/// </summary>
			public TextElement Add(TextElement element)
			{
				element.Parent = this;
				elements.Add(element);
				return element;
			}

			/// <summary>
			/// Spans from the origin to PageSize, for example 1748×2480 for the pages built below.
			/// </summary>
			public VectorRectangle GetBoundedBox()
			{
				return new VectorRectangle(Vector.Empty, size);
			}

			/// <summary>
			/// Returns the first element, in insertion order, whose box contains the point. A point
			/// on the page that misses every element gives null.
			/// </summary>
			public JalveVex.Framework.IElement GetElementAt(Vector point)
			{
				foreach (TextElement e in elements)
					if (e.GetBoundedBox().Contains(point))
						return e;
				return null;
			}

			/// <summary>
			/// Elements paint in insertion order, so later ones cover earlier ones where they
			/// overlap.
			/// </summary>
			public void Paint(PaintArguments args)
			{
				foreach (TextElement e in elements)
					e.Paint(args);
			}
		}

		public class TextElement : IDocumentElement
		{
			private ICompositeElement parent;
			private VectorRectangle bounds;
			/// <summary>
			/// Public fields that callers set after construction; IDocumentElement reads them
			/// through the explicit properties below.
			/// </summary>
			public string Text;
			public string Bookmark = "";
			public string Hyperlink = "";
			public string Tooltip = "";

			public TextElement(VectorRectangle bounds, string text)
			{
				this.bounds = bounds;
				Text = text;
			}

			public ICompositeElement Parent
			{
				get { return parent; }
				set { parent = value; }
			}

			/// <summary>
			/// Explicit implementations are needed because a class cannot have a public field and a
			/// public property with the same name.
			/// </summary>
			string IDocumentElement.Bookmark { get { return Bookmark; } }
			string IDocumentElement.Hyperlink { get { return Hyperlink; } }
			string IDocumentElement.Tooltip { get { return Tooltip; } }

			public bool FindText(string text, CompareOptions options)
			{
				// Culture-invariant substring search with the caller's options. For example,
				// "page" with IgnoreCase matches "This is page 2".
				return CultureInfo.InvariantCulture.CompareInfo.IndexOf(Text, text, options) >= 0;
			}

			public VectorRectangle GetBoundedBox()
			{
				return bounds;
			}

			public JalveVex.Framework.IElement GetElementAt(Vector point)
			{
				// A leaf returns itself for any point; Page has already done the bounds check.
				return this;
			}

			public void Paint(PaintArguments args)
			{
				// Elements with a hyperlink get a light blue background; the rest are beige.
				args.Stream.FillRectangle(new SolidFill(Hyperlink != "" ? Color.LightBlue : Color.Beige), bounds);
				args.Stream.DrawText(Text, new Font("Arial", 14), new SolidFill(Color.Black), bounds, ContentAlignment.MiddleCenter);
			}
		}

		/// <summary>
		/// The Editor attribute names TextEditor as the InplaceEditor for this type; plain
		/// TextElements carry no such attribute.
		/// </summary>
		[Editor(typeof(TextEditor), typeof(InplaceEditor))]
		public class EditableText : TextElement
		{
			public EditableText(VectorRectangle bounds, string text) : base(bounds, text)
			{
			}
		}

		/// <summary>
		/// A text box over the element; its text goes back into the element.
		/// </summary>
		public class TextEditor : InplaceEditor
		{
			private ViewFrame frame;

			/// <summary>
			/// The frame is stored for EndEdit, so EndEdit works only after CreateControl has run.
			/// </summary>
			public override Control CreateControl(JalveVex.Framework.IElement element, ViewFrame frame)
			{
				this.frame = frame;
				// Multiplying by ScreenDPI / Inch.K turns model units into pixels, the inverse of
				// Widget's pixel-to-model conversion.
				VectorRectangle bounds = frame.View.GetElementBounds(element) * (ViewManager.ScreenDPI / Unit.Inch.K);
				TextBox box = new TextBox();
				box.Multiline = true;
				box.Text = ((TextElement)element).Text;
				box.Location = new Point((int)bounds.X, (int)bounds.Y);
				box.Size = new Size((int)bounds.Width, (int)bounds.Height);
				box.Dock = DockStyle.Fill;
				return box;
			}

			public override void EndEdit(JalveVex.Framework.IElement element, Control control)
			{
				((TextElement)element).Text = control.Text;
				// Invalidate the manager so the view repaints with the new text.
				frame.Manager.Invalidate();
			}
		}

		/// <summary>
		/// Three A5 pages: a contents bookmark, a hyperlink back to it with a tooltip, an editable
		/// text, and the word "page" on each page to find.
		/// </summary>
		public static Document CreateDocument()
		{
			Document document = new Document();
			for (int i = 0; i < 3; i++)
			{
				Page page = new Page(new Vector(1748, 2480));
				document.Pages.Add(page);
				// Each page's title sits lower by 300 per page: y = 200 for page 1, 500 for page 2
				// and 800 for page 3, each box 1300×200.
				page.Add(new TextElement(new VectorRectangle(200, 200 + 300 * i, 1300, 200), "This is page " + (i + 1)));
			}
			((Page)document.Pages[0]).Add(new TextElement(new VectorRectangle(200, 1200, 1300, 200), "Introduction")).Bookmark = "#Introduction";
			// The hyperlink uses the same "#Introduction" string as the bookmark on page 1.
			TextElement link = ((Page)document.Pages[1]).Add(new TextElement(new VectorRectangle(200, 1500, 1300, 200), "Back to the introduction"));
			link.Hyperlink = "#Introduction";
			link.Tooltip = "Goes to page 1";
			((Page)document.Pages[2]).Add(new EditableText(new VectorRectangle(200, 1800, 1300, 200), "Edit me"));
			return document;
		}

		public static void Run()
		{
			// The view and tool set here are the starting state; the menus below replace them.
			Document document = CreateDocument();
			Form form = new Form();
			form.Text = "Viewing";
			form.ClientSize = new Size(800, 600);
			ViewFrame frame = new ViewFrame();
			frame.Dock = DockStyle.Fill;
			form.Controls.Add(frame);
			form.Controls.Add(new ViewFrameSplitter() { Dock = DockStyle.Bottom, Height = 8 });
			// DocumentViewerTool takes a PanTool as its second argument.
			frame.View = new OnePageView(document, frame.Manager);
			frame.Tool = new DocumentViewerTool(frame.Manager, new PanTool(frame.Manager));

			MainMenu menu = new MainMenu();
			MenuItem views = menu.MenuItems.Add("View");
			// Each item replaces frame.View with a new view over the same document and manager.
			views.MenuItems.Add(new MenuItem("One page", (s, e) => frame.View = new OnePageView(document, frame.Manager), Shortcut.Ctrl1));
			views.MenuItems.Add(new MenuItem("Multi page 2x2", (s, e) => frame.View = new MultiPageView(document, frame.Manager, 2, 2), Shortcut.Ctrl2));
			views.MenuItems.Add(new MenuItem("Continued", (s, e) => frame.View = new ContinuedPageView(document, frame.Manager), Shortcut.Ctrl3));
			// ElementView shows page 1 through its element interfaces instead of through the
			// document.
			views.MenuItems.Add(new MenuItem("Element (page 1)", (s, e) => frame.View = new ElementView((Page)document.Pages[0], frame.Manager), Shortcut.Ctrl4));
			views.MenuItems.Add(new MenuItem("Isolated page", (s, e) => frame.View = new IsolatedPageView(document, frame.Manager), Shortcut.Ctrl5));
			views.MenuItems.Add(new MenuItem("Empty", (s, e) => frame.View = new EmptyView(frame.Manager), Shortcut.Ctrl6));
			views.MenuItems.Add(new MenuItem("Rulers", (s, e) => frame.RulersVisible = !frame.RulersVisible, Shortcut.CtrlR));

			MenuItem tools = menu.MenuItems.Add("Tool");
			tools.MenuItems.Add(new MenuItem("Pan", (s, e) => frame.Tool = new PanTool(frame.Manager), Shortcut.CtrlP));
			tools.MenuItems.Add(new MenuItem("Dynamic zoom", (s, e) => frame.Tool = new DynamicZoomTool(frame.Manager), Shortcut.CtrlZ));
			tools.MenuItems.Add(new MenuItem("Document viewer", (s, e) => frame.Tool = new DocumentViewerTool(frame.Manager, new PanTool(frame.Manager)), Shortcut.CtrlD));
			tools.MenuItems.Add(new MenuItem("Disabled", (s, e) => frame.Tool = new DisabledTool()));

			MenuItem zoom = menu.MenuItems.Add("Zoom");
			foreach (double scale in new double[] { 0.25, 0.5, 1, 2 })
			{
				// Copying the loop value into a local gives each menu item its own value, so "50
				// %" sets Zoom(0.5).
				double z = scale;
				zoom.MenuItems.Add(z * 100 + " %", (s, e) => frame.View.Zoom = new Zoom(z));
			}
			zoom.MenuItems.Add(new MenuItem("Page width", (s, e) => frame.View.Zoom = new Zoom(ZoomMode.PageWidth, 1), Shortcut.CtrlW));
			zoom.MenuItems.Add(new MenuItem("Whole page", (s, e) => frame.View.Zoom = new Zoom(ZoomMode.WholePage, 1), Shortcut.CtrlH));
			// The region runs from the origin to half the manager's client size. An 800×600 client
			// gives a 400×300 region.
			zoom.MenuItems.Add("Region (top left quarter)", (s, e) => frame.View.ZoomRegion(new VectorRectangle(Vector.Empty, frame.Manager.ClientSize / 2)));

			MenuItem go = menu.MenuItems.Add("Go");
			go.MenuItems.Add(new MenuItem("Page up", (s, e) => frame.View.PageUp(), Shortcut.F7));
			go.MenuItems.Add(new MenuItem("Page down", (s, e) => frame.View.PageDown(), Shortcut.F8));
			go.MenuItems.Add(new MenuItem("Find first \"page\"", (s, e) => Find(frame, true), Shortcut.CtrlF));
			go.MenuItems.Add(new MenuItem("Find next", (s, e) => Find(frame, false), Shortcut.F3));
			go.MenuItems.Add(new MenuItem("Edit \"Edit me\"", (s, e) =>
			{
				// Index 1 on page 3 is the EditableText; index 0 is that page's title.
				JalveVex.Framework.IElement editable = (JalveVex.Framework.IElement)((Page)document.Pages[2]).Elements[1];
				try
				{
					// The view scrolls the element into sight before editing starts. An
					// ArgumentException from either call is shown in the window title instead of
					// ending the program.
					frame.View.EnsureVisible(editable);
					frame.Edit(editable);
				}
				catch (ArgumentException ex)
				{
					form.Text = "Viewing: " + ex.Message;
				}
			}, Shortcut.CtrlE));
			MenuItem contents = go.MenuItems.Add("Contents");
			// The placeholder item lets the submenu open so that Popup fires. Popup then rebuilds
			// the items from the current view's GetContents each time.
			contents.MenuItems.Add("");
			contents.Popup += (s, e) =>
			{
				contents.MenuItems.Clear();
				foreach (IDocumentElement element in frame.View.GetContents())
				{
					// Each item captures its own copy of the element, so each one scrolls to its
					// own bookmark.
					IDocumentElement target = element;
					contents.MenuItems.Add(target.Bookmark, (s1, e1) => frame.View.EnsureVisible(target));
				}
			};

			MenuItem units = menu.MenuItems.Add("Units");
			foreach (Unit unit in new Unit[] { Unit.Millimeter, Unit.Inch, Unit.Point, Unit.Pixel })
			{
				Unit u = unit;
				// Sets the unit of the frame's rulers.
				units.MenuItems.Add(u.Name, (s, e) => frame.MeasureUnit = u);
			}

			form.Menu = menu;
			Application.Run(form);
		}

		private static void Find(ViewFrame frame, bool first)
		{
			// Only a DocumentView can find text; with any other view the menu item does nothing.
			DocumentView view = frame.View as DocumentView;
			if (view == null)
				return;
			// Searches downward for "page", ignoring case.
			FindTextArgument args = new FindTextArgument("page", CompareOptions.IgnoreCase, FindDirection.Down);
			try
			{
				// FindFirst starts from the beginning and FindNext goes on from the last match. A
				// null result shows "not found", and an ApplicationException's message is shown
				// instead.
				IDocumentElement found = first ? view.FindFirst(args) : view.FindNext(args);
				// The cast holds here because every element in this document is a TextElement.
				frame.FindForm().Text = "Viewing: " + (found == null ? "not found" : ((TextElement)found).Text);
			}
			catch (ApplicationException e)
			{
				frame.FindForm().Text = "Viewing: " + e.Message;
			}
		}
	}
}
