/*
 * Lays all document pages out in one vertical column on screen, each page below the previous one
 * with pageGap between them, and routes point mapping, hit testing, painting, invalidation and
 * ruler positions through that layout. A page's placement is found by a walk: ResetBounds starts
 * at Origin, then MoveNextBound is called page by page in document order, and CurrentBound is read
 * after each call as that page's screen rectangle. The walk state (currentBound, pageTop) is
 * shared by every method that walks, so only one walk can run at a time. wholeSize and maxPageSize
 * are recomputed through CalculateWholeSize when a page is added, removed or resized, and they
 * drive zoom fitting and origin clamping.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using JalveVex.Framework.Model.Design;
using JalveVex.Framework.Drawing;

namespace JalveVex.Framework.Model.Viewing
{
	/// <summary>
	/// Вид на документ с отсутствием межстраничных промежутков.
	/// </summary>
	/// <remarks>Использовать только для страниц одинаковых размеров.</remarks>
	[ExcludeDocumentation]
	public partial class ContinuedPageView : JalveVex.Framework.Model.Viewing.DocumentView
	{
		/// <summary>
		/// Промежуток между страницами в точках.
		/// </summary>
		double pageGap;

		/// <summary>
		/// Размер всех страниц в одну линию.
		/// </summary>
		private Vector wholeSize;

		/// <summary>
		/// Maximal page size.
		/// </summary>
		private Vector maxPageSize;

		/// <summary>
		/// Нижний правый угол и верхний левый, содержащий все страницы.
		/// </summary>
		/// <remarks>Нельзя допустить, чтобы страницы двигались относительно друг друга, только вместе.
		/// Если удастся, то скроллинг и масштабирование можно сэкономить,
		/// или же значительно ускорить.</remarks>
		VectorRectangle currentBound;

		/// <summary>
		/// Положение текущей страницы.
		/// </summary>
		Vector pageTop;

		/// <summary>
		/// Returns Empty because each walk places pages from Origin, with no extra offset.
		/// </summary>
		protected override Vector LocationToScreen
		{
			get
			{
				return Vector.Empty;
			}
		}

		/// <summary>
		/// Номер текущей страницы.
		/// </summary>
		public override int PageNumber
		{
			get
			{
				// The current page is the one under the vertical centre of the client area, as
				// found by PageNumberByPoint.
				return PageNumberByPoint(new VectorRectangle(new Vector(0, 0), Manager.ClientSize).Center);
			}
			set
			{
				// Setting the number that is already current leaves the scroll position untouched.
				if (PageNumber == value)
					return;
				// Sums each earlier page's scaled height plus one gap to get the target page's
				// offset. For example, two 400-pixel pages and a gap of 10 put page 2 at 820, so
				// Origin.Y becomes minMargin - 820 and that page's top sits minMargin below the
				// client top. X is kept.
				double ypos = 0;
				for (int i = 0; i < value; i++)
					ypos += ScaleToScreen((Document.Pages[i] as IPage).PageSize).Height + pageGap;
				Origin = new Vector(Origin.X, -ypos + minMargin);
			}
		}

		VectorRectangle CurrentBound
		{
			get
			{
				return currentBound;
			}
		}

		public override Vector ToElement(IElement element, Vector point)
		{
            // Walks up the Parent chain. Insert(0) keeps the transforming ancestors in root-first
            // order, and top_elem ends as the root, which must be one of the document's pages.
            IElement current = element;
            IElement top_elem = element;
            // The transforms are undone from the page down to the element.
            System.Collections.ArrayList transforms = new System.Collections.ArrayList();
            while (current != null)
            {
                ITransformElement te = current as ITransformElement;
                if (te != null)
                    transforms.Insert(0, te);
                top_elem = current;
                current = current.Parent;
            }
            IPage page = (top_elem as IPage);
            if (!Document.Pages.Contains(page))
                throw new ArgumentException("Unknown element");
            // The page's screen location is removed before unscaling, so the transforms receive
            // the point in page units.
            Vector newPoint = ScaleFromScreen(point - GetPageLocation(page));
            foreach (ITransformElement te in transforms)
                newPoint = te.TransformToElement(newPoint);
            return newPoint;
		}

		public override VectorRectangle GetElementBounds(IElement element)
		{
			// Maps the bounding box's top-left and far corner through ToView and builds the screen
			// rectangle between them.
			VectorRectangle bbox = element.GetBoundedBox();
			Vector p1 = ToView(element, bbox.Location);
			return new VectorRectangle(p1,ToView(element, bbox.Location + bbox.Size)-p1);
		}
		
		/// <summary>
		/// Walks from the first page on every call, so the cost grows with the page index; it also
		/// resets the shared walk state. Throws when the page is not in the document.
		/// </summary>
		Vector GetPageLocation(IPage page)
		{
			ResetBounds();
			foreach (IPage i in Document.Pages)
			{
				MoveNextBound(i);
				if (i == page)
					return CurrentBound.Location;
			}
			throw new ArgumentException("Unknown page");
		}

		/// <summary>
		/// Inverse of ToElement: transforms are applied from the element outward, then the point is
		/// scaled and shifted by its page's screen location. A root that is not a page throws here;
		/// a page outside the document makes GetPageLocation throw.
		/// </summary>
		public override Vector ToView(IElement element, Vector point)
		{
            Vector newPoint = point;
            IElement current = element;
            IElement top_elem = element;
            while (current != null)
            {
                ITransformElement te = current as ITransformElement;
                if (te != null)
                    newPoint = te.TransformFromElement(newPoint);
                top_elem = current;
                current = current.Parent;
            }
            IPage page = (top_elem as IPage);
            if (page == null)
                throw new ArgumentException("Unknown element");
            return ScaleToScreen(newPoint) + GetPageLocation(page);
		}

		/// <summary>
		/// Сбрасывает текущую границу.
		/// </summary>
		void ResetBounds()
		{
			// pageTop starts at Origin, so the first page is placed at the current scroll
			// position.
			currentBound = VectorRectangle.Empty;
			pageTop = Origin;
		}

		/// <summary>
		/// Размеры видимой части области документа.
		/// </summary>
		protected override Vector VisibleAreaSize
		{
			get
			{
				// Size in document units of all pages, without the gaps.
				return wholeSize;
			}
		}

		/// <summary>
		/// Размеры видимой области в экранных координатах.
		/// </summary>
		protected override Vector VisibleAreaSizeToScreen
		{
			get
			{
				// The n-1 gaps between n pages are added after scaling, in screen units.
				return ScaleToScreen(wholeSize) + new Vector(0, pageGap * (Document.Pages.Count - 1));
			}
		}

		protected override Vector MaxPageSize
		{
			get 
			{
				return maxPageSize;
			}
		}

		protected override VectorRectangle GetVisibleRegion(PageInvalidateEventArgs args)
		{
			// Walks pages up to args.PageIndex. Only the target page yields a rectangle, made of
			// its screen top-left plus the scaled region, and only if the page overlaps the client
			// area; otherwise the result is Empty.
			VectorRectangle viewRect = new VectorRectangle(0,0,Manager.ClientSize.Width,Manager.ClientSize.Height);
			ResetBounds();
			for (int i = 0; i <= args.PageIndex; i++)
			{
				IPage page = (IPage)Document.Pages[i];
				MoveNextBound(page);
				VectorRectangle pgrect = CurrentBound;
				VectorRectangle inv = viewRect & pgrect;
				if (inv.IsEmpty) continue;
				if (i != args.PageIndex) continue;
				return new VectorRectangle(
					pgrect.TopLeft + ScaleToScreen(args.Region.TopLeft),
					ScaleToScreen(args.Region.Size));
			}
			return VectorRectangle.Empty;
		}

		private void document_Invalidated(object sender, PageInvalidateEventArgs args)
		{
			// Layout changes (add, remove, resize) recompute the sizes and repaint the whole
			// client. A region change repaints only the mapped part of one page, and nothing when
			// that page is off screen.
			switch (args.Mode)
			{
				case PageInvalidationMode.PageAdded:
					CalculateWholeSize();
					Manager.Invalidate();
					break;
				case PageInvalidationMode.PageRemoved:
					CalculateWholeSize();
					Manager.Invalidate();
					break;
				case PageInvalidationMode.PageSizeChanged:
					CalculateWholeSize();
					Manager.Invalidate();
					break;
				case PageInvalidationMode.RegionInvalidation:
					VectorRectangle inv = GetVisibleRegion(args);
					if (inv != VectorRectangle.Empty)
						Manager.Invalidate(inv);
					break;
			}
		}

		public override void Paint(PaintArguments args)
		{
			// Only pages whose screen rectangle meets both the clip and the client area are
			// painted.
			VectorRectangle viewRect = args.ClipRectangle & new VectorRectangle(0, 0, Manager.ClientSize.Width, Manager.ClientSize.Height);
			ResetBounds();
			foreach (IPage page in Document.Pages)
			{
				MoveNextBound(page);
				VectorRectangle placeRect = CurrentBound;
				VectorRectangle invalidationRect = viewRect & placeRect;
				if (invalidationRect.IsEmpty) continue;
				using (Matrix m = new Matrix())
				{
					args.Stream.BeginGroup();
					// Translate then scale: page units are zoomed first and then shifted to the
					// page's screen position.
					m.Translate((float)placeRect.X, (float)placeRect.Y);
					m.Scale((float)this.Zoom.Scale, (float)this.Zoom.Scale);
					args.Stream.Transform(m);
                    VectorRectangle pageRectangle = page.GetBoundedBox();
					// The white background and black border are sized from the page's bounding box
					// and start at the page's own origin.
					args.Stream.FillRectangle(new SolidFill(Color.White), new VectorRectangle(0, 0, pageRectangle.Width, pageRectangle.Height));
					args.Stream.DrawRectangle(new SimpleStroke( LineStyle.Solid, Color.Black, ScaleFromScreen(1*DocumentDPI/ScreenDPI)),new VectorRectangle(0, 0, pageRectangle.Width, pageRectangle.Height));
					// The grid is optional and is painted only when the manager provides
					// IGridService.
					IGridService gridService = (IGridService)Manager.GetService(typeof(IGridService));
					if (gridService!=null)
						gridService.Paint(args.Stream, new VectorRectangle(0, 0, pageRectangle.Width, pageRectangle.Height), DocumentDPI/ScreenDPI, Zoom.Scale);
					// The clip rectangle is shifted and scaled into the page's own coordinates before
					// the page paints itself.
					page.Paint(new PaintArguments(args.Stream, ScaleFromScreen(new VectorRectangle(args.ClipRectangle.Location - placeRect.Location, args.ClipRectangle.Size))));
					args.Stream.EndGroup();
					// The current element's dashed red frame is drawn only while painting its own
					// page, from its corners mapped through ToView.
					if (CurrentElement != null && Document.Pages.IndexOf(page) == CurrentElementPage)
					{
						m.Reset();
						m.Scale((float)this.Zoom.Scale, (float)this.Zoom.Scale);
						args.Stream.BeginGroup();

						IElement elem = CurrentElement;
						VectorRectangle cbb = elem.GetBoundedBox();
						Vector loc = ToView(elem, cbb.Location);
						Vector end = ToView(elem, cbb.Location + cbb.Size);
						Stroke s = new SimpleStroke(LineStyle.Dash, Color.Red, 10);
                        args.Stream.DrawRectangle(s, new VectorRectangle(loc, end - loc));
						args.Stream.EndGroup();
					}
				}
			}
		}

		protected override Zoom ReCalculateZoom(Zoom value)
		{
			Zoom result = value;
			switch (value.Mode)
			{
				case ZoomMode.PageWidth:
					// PageWidth fits the column width between margins. For example, client width
					// 820, minMargin 10 and a width of 400 give a scale of 2.
					result = new Zoom(ZoomMode.PageWidth, ((Manager.ClientSize.Width - minMargin * 2) / VisibleAreaSize.Width));
					break;
				case ZoomMode.WholePage:
					// WholePage takes the smaller ratio so the largest page fits both ways. For
					// example, a 400x600 page in an 820x620 client with a margin of 10 gives
					// min(2, 1) = 1. Other modes pass to the base handling unchanged.
					double sx = (Manager.ClientSize.Width - minMargin * 2) / MaxPageSize.Width;
					double sy = (Manager.ClientSize.Height - minMargin * 2) / MaxPageSize.Height;
					result = new Zoom(ZoomMode.WholePage, Math.Min(sx, sy));
					break;
			}
			return base.ReCalculateZoom(result);
		}

		protected override Vector ReCalculateOrigin(Vector value)
		{
			Vector result = value;
            // A column that fits with its margins is centred; for example, width 600, margin 10
            // and client 800 give X = 100. Otherwise the left edge is kept at most minMargin in
            // from the client edge, and the column is pulled in when more than minMargin of space
            // would open on the right.
            Vector screenSize = ScaleToScreen(wholeSize);
			double gaps = pageGap * (Document.Pages.Count - 1);
			if (screenSize.Width + minMargin*2 <= Manager.ClientSize.Width)
				result.X = (Manager.ClientSize.Width - screenSize.Width)/2;
			else if (result.X > minMargin)
                result.X = minMargin;
			else if (Manager.ClientSize.Width - (result.X + screenSize.Width) > minMargin)
				result.X = Manager.ClientSize.Width - (screenSize.X + minMargin);

			// The same rule applies vertically, counting the gaps in the column height.
			if (screenSize.Height + gaps + minMargin*2 <= Manager.ClientSize.Height)
				result.Y = (Manager.ClientSize.Height - screenSize.Height - gaps)/2;
            else if (result.Y > minMargin)
                result.Y = minMargin;
            else if (Manager.ClientSize.Height - (result.Y + screenSize.Height + gaps) > minMargin)
                result.Y = Manager.ClientSize.Height - (screenSize.Y + gaps + minMargin);

			return result;
		}

		/// <summary>
		/// Walks page tops from Origin and returns the page before the first top that lies below
		/// the point. For example, with Origin.Y 20, 400-pixel pages and a gap of 10, the tops are
		/// 20, 430 and 840, so Y=500 gives 1. Points above the first page give 0, points below all
		/// pages give the last page, and an empty document gives -1.
		/// </summary>
		int PageNumberByPoint(Vector point)
		{
			Vector ppoint = Origin;
			for (int i=0;i<Document.Pages.Count;i++)
			{
				IPage page = (IPage)Document.Pages[i];
				VectorRectangle pageRect = new VectorRectangle(ppoint,ScaleToScreen(page.PageSize));
				if (point.Y<pageRect.Top)
					return Math.Max(i-1,0);
				ppoint.Y += pageRect.Height + pageGap;
			}
			return Document.Pages.Count - 1;
		}

		public override void EnsureVisible(IElement element)
		{
			Vector newOrigin = Origin;
			// Climbs Parent links to the root; an element with no parent is not scrolled to.
			ICompositeElement page = element.Parent;
            if (page != null)
            {
                while (page.Parent != null)
                    page = page.Parent;
            }
			if (page != null)
			{
				// The origin change sits inside try/finally so that EndUpdate runs even if a step
				// throws.
				Manager.BeginUpdate();
				try
				{
					VectorRectangle visible = new VectorRectangle(0,0,Manager.ClientSize.Width,Manager.ClientSize.Height);
					ResetBounds();
					foreach (IPage page1 in Document.Pages)
					{
						MoveNextBound(page1);
						VectorRectangle placeRect = CurrentBound;
						if (page1 == page)
						{
							// The element's box is scaled and moved to its page's screen position.
							// Origin then shifts by the overflow, with bottom taking priority over
							// top and right over left when the box is larger than the client.
							VectorRectangle bbx = ScaleToScreen(element.GetBoundedBox());
							bbx.Location += placeRect.Location;
							if (bbx.Bottom > visible.Bottom)
								newOrigin.Y -= bbx.Bottom - visible.Bottom;
							else if (bbx.Top < visible.Top)
								newOrigin.Y -= bbx.Top - visible.Top;

							if (bbx.Right > visible.Right)
								newOrigin.X -= bbx.Right - visible.Right;
							else if (bbx.Left < visible.Left)
								newOrigin.X -= bbx.Left - visible.Left;
							Origin = newOrigin;
						}
					}
				}
				finally
				{
					Manager.EndUpdate();
				}
			}
		}

		public override IElement GetElementAt(Vector point)
		{
			// Returns the hit on the first page whose screen rectangle holds the point, in that
			// page's units, or null outside all pages.
			ResetBounds();
			foreach (IPage page in Document.Pages)
			{
				MoveNextBound(page);
				VectorRectangle placeRect = CurrentBound;
				if (placeRect.Contains(point))
					return page.GetElementAt(ScaleFromScreen(point - placeRect.Location));
			}
			return null;
		}

		protected override double GapsHeight(Vector center)
		{
			// Gives the total gap height above the page under center: one gap per earlier page.
			return PageNumberByPoint(center)*pageGap;
		}

		public override double HRulerViewLocation
		{
			get
			{
				// Centres the current page's width within the column width, measured from
				// Origin.X; returns 0 for an empty document.
				if (PageNumber != -1)
					return Origin.X+(this.VisibleAreaSizeToScreen.Width - ScaleToScreen((Document.Pages[PageNumber] as IPage).PageSize.Width))/2;
				return 0;
			}
		}

		public override double HRulerViewSize
		{
			get
			{
				if (PageNumber != -1)
					return ScaleToScreen((Document.Pages[PageNumber] as IPage).PageSize.Width);
				return 0;
			}
		}

		public override double VRulerViewLocation
		{
			get
			{
				int pageNumber = PageNumber;
				if (pageNumber == -1)
					return 0;
				IPage page = Document.Pages[pageNumber] as IPage;
				if (page == null)
					return 0;

				// Walks the pages to find the current page's screen top.
				ResetBounds();
				foreach (IPage page1 in Document.Pages)
				{
					MoveNextBound(page1);
					VectorRectangle placeRect = CurrentBound;
					if (page1 == page)
						return placeRect.Location.Y;
				}
				throw new ApplicationException("Page not found");
			}
		}

		public override double VRulerViewSize
		{
			get
			{
				if (PageNumber != -1)
					return ScaleToScreen((Document.Pages[PageNumber] as IPage).PageSize.Height);
				return 0;
			}
		}
	}
}
