/*
 * Shows one document page at a time at the base Origin, scaled by the zoom, and maps points
 * between the screen and element coordinates. The pageNumber field holds that page; the PageNumber
 * getter pulls it back into range when pages disappear, and the setter moves the origin and
 * recomputes the zoom for the new page. ToElement and ToView walk an element's parent chain,
 * undoing or applying each ITransformElement, and refuse elements whose topmost ancestor is not
 * the current page. Document invalidation events select a page when the first one arrives and
 * repaint only what the change touches.
 */
using JalveVex.Framework;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Model.Design;

using System;
using System.Drawing;

namespace JalveVex.Framework.Model.Viewing
{
	/// <exclude/>	
	[ExcludeDocumentation]
	public class OnePageView: DocumentView
	{
	    /// <summary>
	    /// Current page index, -1 while the document has no pages; after removals it can fall out
	    /// of range until PageNumber is read.
	    /// </summary>
	    int pageNumber;

        public OnePageView(IDocument document, ViewManager manager): base(document, manager)
		{
			pageNumber = -1;

			if(document.Pages.Count != 0)
			{
				pageNumber = 0;
			}
						
			Document.Invalidated += document_Invalidated;
		}

        protected override JalveVex.Framework.Drawing.Vector VisibleAreaSizeToScreen
        {
            get { return ScaleToScreen(VisibleAreaSize); }
        }

        protected override JalveVex.Framework.Drawing.Vector LocationToScreen
        {
            get { return JalveVex.Framework.Drawing.Vector.Empty; }
        }

        public override int PageNumber
        {
			get
			{
				// An out-of-range stored index is repaired on read: with 5 pages a stored 7
				// becomes the last page, 4, a negative one becomes 0, and with no pages it becomes
				// -1.
				if (pageNumber < 0 || pageNumber >= Document.Pages.Count)
				{
					if(Document.Pages.Count > 0)
					{
						if(Document.Pages.Count <= pageNumber)
						{
							pageNumber = Document.Pages.Count - 1;
						}
						else
						{
							pageNumber = 0;
						}   
					}
					else
					{
						pageNumber = -1;
					}
				}
				return pageNumber;
			}
			set
			{
				// This compares with the field, not the getter, so no repair happens before the
				// change.
				if(value != pageNumber)
				{
					if(value >= 0 && value < Document.Pages.Count)
					{
						JalveVex.Framework.Drawing.Vector newOrigin = JalveVex.Framework.Drawing.Vector.Empty;

						// The height is scaled with the zoom in effect before ReCalculateZoom runs
						// below.
						JalveVex.Framework.Drawing.Vector newSize = ScaleToScreen((Document.Pages[value] as IPage).PageSize);

						// Paging forward shows the new page from its top at minMargin; paging back
						// aligns its bottom one minMargin above the client bottom, so client
						// height 600 and a scaled page height of 1000 give Y = 600 - 1000 - 10 =
						// -410. X is kept.
						if(value > pageNumber)
						{
							newOrigin = new JalveVex.Framework.Drawing.Vector(Origin.X, minMargin);
						}
						else
						{
							newOrigin = new JalveVex.Framework.Drawing.Vector(Origin.X, Manager.ClientSize.Height - newSize.Height - minMargin);
						}

						// pageNumber is set before the zoom is recomputed, because ReCalculateZoom
						// reads VisibleAreaSize, which is the size of the page PageNumber returns.
						pageNumber = value;

						Origin = newOrigin;
					
						// The zoom is recalculated for the new page, so the page-width and
						// whole-page modes follow its size.
						zoom = ReCalculateZoom(zoom);
					}
					else
					{
						// -1 is accepted only while the document is empty; any other out-of-range
						// value throws.
						if(Document.Pages.Count != 0 || value != -1)
						{
							throw new IndexOutOfRangeException("Invalid page number");
						}
						pageNumber = value;
					}
					
					Manager.Invalidate();
					Manager.UpdateView();
					
				}
			}
        }
        public override double HRulerViewLocation
        {
            // The rulers start at the page corner, which is the Origin, and span the page's scaled
            // size.
            get { return Origin.X; }
        }

        public override double HRulerViewSize
        {
            get
            {
                if (PageNumber != -1)
                {
                    return ScaleToScreen((Document.Pages[PageNumber] as IPage).PageSize.Width);
                }
                return 0;
            }
        }

        public override double VRulerViewLocation
        {
            get { return Origin.Y; }
        }

        public override double VRulerViewSize
        {
            get
            {
                if (PageNumber != -1)
                {
                    return ScaleToScreen((Document.Pages[PageNumber] as IPage).PageSize.Height);
                }
                return 0;
            }
        }

		protected override JalveVex.Framework.Drawing.Vector VisibleAreaSize
		{
			get
			{
				if (PageNumber != -1)
				{
					// The page size in document units, or empty when there is no page.
					return (Document.Pages[PageNumber] as IPage).PageSize;
				}
				return JalveVex.Framework.Drawing.Vector.Empty;
			}
		}

        public override IElementCollection GetIncludingElements(JalveVex.Framework.Drawing.VectorRectangle bounds)
        {
            IElementCollection list = new IElementCollection();
            // Only elements of the current page are searched; with no page the list stays empty.
            if (PageNumber >= 0)
            {
                FindIntersectingElements(list, bounds, Document.Pages[PageNumber] as IElement);
            }
            return list;
        }

        /// <summary>
        /// Converts a screen point to the element's local coordinates. The origin is removed and the
        /// point unscaled first, then each transforming ancestor is undone from the page down to
        /// the element.
        /// </summary>
        public override JalveVex.Framework.Drawing.Vector ToElement(IElement element, JalveVex.Framework.Drawing.Vector point)
        {
            JalveVex.Framework.Drawing.Vector newPoint = ScaleFromScreen(point - Origin);
            System.Collections.ArrayList transforms = new System.Collections.ArrayList();

            IElement current = element;
            IElement last = element;
            while (current != null)
            {
                if (current is ITransformElement)
                {
                    // Inserting at the front orders the transforms from the page downward, so the
                    // outermost one is undone first; the element itself is included when it
                    // transforms.
                    transforms.Insert(0, current);
                }
                last = current;
                current = current.Parent;
            }
            // After the loop last is the topmost ancestor, which must be the current page.
            IPage page = last as IPage;

            if(PageNumber == -1 || !object.ReferenceEquals(page, Document.Pages[PageNumber]))
            {
                throw new ArgumentException("Unknown element");
            }
            foreach (ITransformElement te in transforms)
            {
                newPoint = te.TransformToElement(newPoint);
            }

            return newPoint;
        }

        public override JalveVex.Framework.Drawing.Vector ToView(IElement element, JalveVex.Framework.Drawing.Vector point)
        {
            JalveVex.Framework.Drawing.Vector newPoint = point;

            IElement current = element;
            IElement last = element;
            while (current != null)
            {
                if (current is ITransformElement)
                {
                    // Transforms are applied from the element outward, the reverse of ToElement's
                    // order.
                    newPoint = (current as ITransformElement).TransformFromElement(newPoint);
                }
                last = current;
                current = current.Parent;
            }
            IPage page = last as IPage;

            if (PageNumber == -1 ||  !object.ReferenceEquals(page, Document.Pages[PageNumber]))
            {
                throw new ArgumentException("Unknown element");
            }

            // The page-space point is scaled to screen units and offset by the Origin.
            return ScaleToScreen(newPoint) + Origin;
        }

        public override void EnsureVisible(IElement element)
        {
            ICompositeElement page = element.Parent;


            while (page != null && page.Parent != null)
            {
                page = page.Parent;
            }

            if (page != null)
            {
                Manager.BeginUpdate();

                // Pages are matched by reference; switching the page moves the origin, so Origin
                // is read only after this loop.
                for (int i = 0; i < Document.Pages.Count; i++)
                {
                    if (object.ReferenceEquals(Document.Pages[i], page))
                    {
                        if (PageNumber == i)
                        {
                            break;
                        }
                        PageNumber = i;
                        break;
                    }
                }
                JalveVex.Framework.Drawing.Vector newOrigin =  Origin;

                try
                {

                    JalveVex.Framework.Drawing.VectorRectangle visibleBounds = new JalveVex.Framework.Drawing.VectorRectangle(0, 0, Manager.ClientSize.Width, Manager.ClientSize.Height);

                    JalveVex.Framework.Drawing.VectorRectangle elementBounds = ScaleToScreen(element.GetBoundedBox());

                    elementBounds.Location += Origin;

                    // An element whose bottom lands at 620 in a client 600 high moves the origin
                    // up by 20; bottom is tested before top and right before left, as in
                    // MultiPageView.
                    if (elementBounds.Bottom > visibleBounds.Bottom)
                    {
                        newOrigin.Y -= elementBounds.Bottom - visibleBounds.Bottom;
                    }
                    else
                        if (elementBounds.Top < visibleBounds.Top)
                        {
                            newOrigin.Y -= elementBounds.Top - visibleBounds.Top;
                        }

                    if (elementBounds.Right > visibleBounds.Right)
                    {
                        newOrigin.X -= elementBounds.Right - visibleBounds.Right;
                    }
                    else
                        if (elementBounds.Left < visibleBounds.Left)
                        {
                            newOrigin.X -= elementBounds.Left - visibleBounds.Left;
                        }


                    Origin = newOrigin;
                    
                }
                finally
                {
                    Manager.EndUpdate();
                }
            }
        }

        public override IElement GetElementAt(JalveVex.Framework.Drawing.Vector point)
        {
            IPage page = Document.Pages[PageNumber] as IPage;
            // The point is made relative to the page corner and divided by the zoom scale before
            // the page's own hit test.
            JalveVex.Framework.Drawing.Vector newpoint = (point - Origin)/Zoom.Scale;
            return page.GetElementAt(newpoint);
        }

        public override void Paint(PaintArguments args)
        {
            using (System.Drawing.Drawing2D.Matrix changeMatrix = new System.Drawing.Drawing2D.Matrix())
            {
                // Translating to the Origin and then scaling lets the white sheet, border, grid
                // and page content be drawn in document units.
                changeMatrix.Translate((float)Origin.X, (float)Origin.Y);
                changeMatrix.Scale((float)Zoom.Scale, (float)Zoom.Scale);

                args.Stream.BeginGroup();
                args.Stream.Transform(changeMatrix);

                //draw white page
                args.Stream.FillRectangle(new SolidFill(Color.White),
                new VectorRectangle(new JalveVex.Framework.Drawing.Vector(0, 0), VisibleAreaSize));

                //draw page border
                args.Stream.DrawRectangle(new SimpleStroke(LineStyle.Solid, Color.Black, ScaleFromScreen(1*DocumentDPI / ScreenDPI)),
                    new VectorRectangle(new JalveVex.Framework.Drawing.Vector(0, 0), VisibleAreaSize));

                // The grid is drawn only when the manager supplies an IGridService; it covers the
                // page area and comes before the page content, which is painted over it.
                IGridService gs = (IGridService)Manager.GetService(typeof(IGridService));

                if (gs != null)
                {
                    gs.Paint(args.Stream, new VectorRectangle(
                        new JalveVex.Framework.Drawing.Vector(0,0), 
                        VisibleAreaSize), DocumentDPI/ScreenDPI, Zoom.Scale);
                }

                // The clip rectangle is moved to the page corner and scaled back to document units
                // before the page paints.
                if (PageNumber != -1)
                    (Document.Pages[PageNumber] as IPage).Paint(
                        new PaintArguments(args.Stream, 
                            ScaleFromScreen(new VectorRectangle(args.ClipRectangle.Location-Origin, args.ClipRectangle.Size))));

                args.Stream.EndGroup();

             

                // The highlight is drawn only when the current element lies on the shown page; its
                // corners come from ToView, which already applies the element transforms, the zoom
                // and the Origin.
                if (CurrentElement != null && PageNumber == CurrentElementPage)
                {
                    changeMatrix.Reset();
                    changeMatrix.Scale((float)Zoom.Scale, (float)Zoom.Scale);
                    args.Stream.BeginGroup();

                    IElement elem = CurrentElement;                    
                    VectorRectangle bound =  elem.GetBoundedBox();

                    JalveVex.Framework.Drawing.Vector loc = ToView(elem, bound.Location);
                    JalveVex.Framework.Drawing.Vector end = ToView(elem, bound.Location + bound.Size);

                    Stroke highlight = new SimpleStroke(LineStyle.Dash, Color.Red, 10);
                    args.Stream.DrawRectangle(highlight, new VectorRectangle(loc, end-loc));
                    args.Stream.EndGroup();
                }

            }

        }

        protected override VectorRectangle GetVisibleRegion(PageInvalidateEventArgs args)
        {
            // Regions on other pages are not on screen; for the current page the region is scaled,
            // offset by the Origin and clipped to the client area.
            if (args.PageIndex == pageNumber)
            {
                return new VectorRectangle(Origin + ScaleToScreen(args.Region.Location), ScaleToScreen(args.Region.Size))
                & new VectorRectangle(0, 0, Manager.ClientSize.Width, Manager.ClientSize.Height);
            }
            return VectorRectangle.Empty;
        }

        public override bool IsVisible(IElement e)
        {
            if (PageNumber >= 0)
            {
                IElement current = e;
                // The element is visible exactly when its topmost ancestor is the current page; an
                // element without a parent is compared as it is.
                while (current.Parent != null)
                {
                    current = current.Parent;
                }
                if (current == Document.Pages[PageNumber])
                {
                    return true;
                }
            }
            return false;
        }

        protected override JalveVex.Framework.Drawing.Vector ReCalculateOrigin(JalveVex.Framework.Drawing.Vector value)
        {
            if (PageNumber == -1)
            {
                return new JalveVex.Framework.Drawing.Vector(minMargin, minMargin);
            }

            JalveVex.Framework.Drawing.Vector newOrigin = value;

            // The same three cases as in MultiPageView: centre content that fits within the
            // margins, else clamp the top gap, else close the bottom gap. A client 800 wide and a
            // scaled page 595 wide give X = (800 - 595) / 2 = 102.5.
            if (VisibleAreaSizeToScreen.Height <= Manager.ClientSize.Height - 2 * minMargin)
            {
                newOrigin.Y = (Manager.ClientSize.Height - VisibleAreaSizeToScreen.Height) / 2;
            }
            else
                if (newOrigin.Y > minMargin)
                {
                    newOrigin.Y = minMargin;
                }
                else 
                    if (Manager.ClientSize.Height - (newOrigin.Y + VisibleAreaSizeToScreen.Height) > minMargin)
                    {
                        newOrigin.Y = Manager.ClientSize.Height - (VisibleAreaSizeToScreen.Y + minMargin);
                    }

            if (VisibleAreaSizeToScreen.Width + minMargin * 2 <= Manager.ClientSize.Width)
            {
                newOrigin.X = (Manager.ClientSize.Width - VisibleAreaSizeToScreen.Width) / 2;
            }
            else
                if (newOrigin.X > minMargin)
                {
                    newOrigin.X = minMargin;
                }
                else
                    if(Manager.ClientSize.Width - (newOrigin.X + VisibleAreaSizeToScreen.Width) > minMargin)
                    {
                        newOrigin.X = Manager.ClientSize.Width - (VisibleAreaSizeToScreen.X + minMargin); 
                    }

            return newOrigin;
        }

        protected override Zoom ReCalculateZoom(Zoom value)
        {   
			Zoom newZoom = value;

			switch (value.Mode)
			{
			case ZoomMode.PageWidth:
				// The scale at which the page width fills the client width minus one margin on
				// each side.
				newZoom = new Zoom(ZoomMode.PageWidth, (Manager.ClientSize.Width - minMargin * 2) / VisibleAreaSize.Width);
				break;
			case ZoomMode.WholePage:
				{
					// Example: a client of 800 by 600, minMargin 10 and a page of 595 by 842 give
					// sx = 780 / 595 ≈ 1.31 and sy = 580 / 842 ≈ 0.69, so the whole page uses 0.69
					// and fits both ways.
					double sx = (Manager.ClientSize.Width - minMargin * 2) / VisibleAreaSize.Width;
					double sy = (Manager.ClientSize.Height - minMargin * 2) / VisibleAreaSize.Height;
					newZoom = new Zoom(ZoomMode.WholePage, Math.Min(sx, sy));
					break;
				}
			}
			// Other modes pass through unchanged, and every result still goes through the base
			// recalculation.
			return base.ReCalculateZoom(newZoom);
        }

        private void document_Invalidated(object sender, PageInvalidateEventArgs args)
        {
            switch (args.Mode)
            {
                case PageInvalidationMode.PageAdded: 
                    // The first page added to an empty view becomes the current one; the view
                    // repaints only when the added page is the one shown.
                    if(PageNumber==-1)
                    {
                        PageNumber = 0;
                    }
                    if(PageNumber == args.PageIndex)
                    {
                        Manager.Invalidate();
                    }
                    break;
                case PageInvalidationMode.PageRemoved:
                    // A removal repaints in every case, and an emptied document clears the current
                    // page.
                    if(Document.Pages.Count == 0)
                    {
                        PageNumber = -1;
                    }
                    Manager.Invalidate();
                    break;
                case PageInvalidationMode.PageSizeChanged:
                    if (PageNumber == args.PageIndex)
                    {
                        Manager.Invalidate();
                    }
                    break;
                case PageInvalidationMode.RegionInvalidation:
                    // Only the on-screen part of the invalidated region, as computed by
                    // GetVisibleRegion, is repainted.
                    VectorRectangle visibleRegion = GetVisibleRegion(args);
                    if (visibleRegion != VectorRectangle.Empty)
                    {
                        Manager.Invalidate(visibleRegion);
                    }
                    break;
            }
        }

	}
}
