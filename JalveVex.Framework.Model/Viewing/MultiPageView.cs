/*
 * Lays document pages out as a grid of HorizontalPageCount by VerticalPageCount pages and shows
 * one such group at a time, shifted by the base Origin and scaled by the zoom. The layout depends
 * on the shown group: FirstVisiblePage is derived from groupNumber, and GetPageCountInRow,
 * GetRowSize, GetPageBounds and Paint all read it, so changing either count or the group moves
 * every page. Rows are centred in the width of the widest row, each page is centred vertically in
 * its row, and minMargin separates pages and rows. PageNumber tracks one page inside the group and
 * moves it to a page still on screen as the view scrolls, while ToView, GetElementAt and
 * EnsureVisible map points through GetPageBounds.
 */
using JalveVex.Framework;
using JalveVex.Framework.Drawing;

using System;
using System.Drawing;

namespace JalveVex.Framework.Model.Viewing
{
	/// <exclude/>	
	[ExcludeDocumentation]
	public class MultiPageView: DocumentView
	{
    /// <summary>
    /// The grid size of one group; both counts stay above zero because their setters reject any
    /// other value.
    /// </summary>
    private int horizontalPageCount;
    private int verticalPageCount;
	
    /// <summary>
    /// Index of the shown group, or -1 when the document had no pages at construction; group g
    /// starts at page g * HorizontalPageCount * VerticalPageCount.
    /// </summary>
    private int groupNumber;
	/// <summary>
	/// Cached current page, -1 until the PageNumber getter first picks one; the getter rewrites it
	/// as the view scrolls.
	/// </summary>
	private int pageNumber;

    public MultiPageView(IDocument document, ViewManager manager, int horizontalPageCount, int verticalPageCount)
      : base(document, manager)
    {
      // Both counts pass through their setters, so a count of zero or less throws here;
      // groupNumber is still 0 at this point, so the setters' group recomputation has nothing to
      // move.
      HorizontalPageCount = horizontalPageCount;
      VerticalPageCount = verticalPageCount;

      if (Document.Pages.Count > 0)
      {
        groupNumber = 0;
      }
      else
      {
        groupNumber = -1;
      }

      // -1 makes the first read of PageNumber choose the page nearest the client origin.
      pageNumber = -1;

     
		  Document.Invalidated += new PageInvalidateEventHandler(Document_Invalidated);

    }


        protected override JalveVex.Framework.Drawing.Vector LocationToScreen
        {
            get { return new JalveVex.Framework.Drawing.Vector(0,0); }
        }


    public int HorizontalPageCount
    {
      get
      {
        return horizontalPageCount;
      }
      set
      {
        // The equality check comes first, so assigning the current value does not throw and does
        // not invalidate.
        if (horizontalPageCount != value)
        {
          if (value <= 0)
          {
            throw new ArgumentException("Invalid value");
          }
          // The group is recomputed so that it still holds the page shown first.
          int first = FirstVisiblePage;
          // The first visible page was read before this assignment because it is computed from
          // both counts.
          horizontalPageCount = value;
          // Example: a 2 by 2 grid on group 1 starts at page 4; setting the count to 3 gives 4 / 6
          // = group 0, pages 0 to 5, which still include page 4. When the first page is 0 the
          // group is already 0 and is left alone.
          if (first > 0)
            groupNumber = first / (HorizontalPageCount * VerticalPageCount);
          Manager.Invalidate();
        }
      }
    }

    public int VerticalPageCount
    {
      get
      {
        return verticalPageCount;
      }
      set
      {
        if (verticalPageCount != value)
        {
          if (value <= 0)
          {
              throw new ArgumentException("Invalid value");
          }
          // As with HorizontalPageCount, the first page is read before the count changes and the
          // group is then recomputed from it.
          int first = FirstVisiblePage;
          verticalPageCount = value;
          if (first > 0)
            groupNumber = first / (HorizontalPageCount * VerticalPageCount);
          Manager.Invalidate();
        }
      }
    }



    private int GroupCount
    {
      get
      {
          // Ceiling of pages over pages per group: 10 pages in a 2 by 2 grid give 10 / 4 = 2, and
          // the remainder 2 adds one, so 3 groups, the last holding pages 8 and 9.
          int result = Document.Pages.Count / (HorizontalPageCount * VerticalPageCount);

          if (Document.Pages.Count % (HorizontalPageCount * VerticalPageCount) > 0)
          {
            result++;
          }
          return result;
      }
    }


    private int GroupNumber
    {
      get
      {
        return groupNumber;
      }
      set
      {
        if (value != groupNumber)
        {
          // Rejects a group whose first page index lies past the page count; with 4 pages per
          // group and 10 pages, group 3 (first page 12) throws.
          if (value * VerticalPageCount * HorizontalPageCount > Document.Pages.Count)
          {
            throw new ArgumentException("Invalud group index");
          }
          groupNumber = value;
          Manager.Invalidate();
        }
      }
    }

    private int FirstVisiblePage
    {
      get
      {
        // -1 means there is no group, so callers test FirstVisiblePage against -1 before laying
        // anything out.
        if (groupNumber >= 0)
        {
          return groupNumber * VerticalPageCount * HorizontalPageCount;
        }
        return -1;
      }
      set
      {
        if (FirstVisiblePage != value)
        {
          // Accepts an existing page index, or -1 only while the document is empty.
          if (value >= Document.Pages.Count || value < -1 || value == -1 && Document.Pages.Count > 0)
          {
            throw new ArgumentException("Invalid page index");
          }
          // The group holding the page is selected, so the property then reads back as that
          // group's start: with 4 pages per group, assigning 6 gives group 1 and FirstVisiblePage
          // 4.
          GroupNumber = value /(HorizontalPageCount * VerticalPageCount);
        }
      }
    }

    public override int PageNumber
    {
      get
      {
        // PageNumber is the visible page nearest the client origin. If the remembered page has
        // scrolled fully out of view, it moves to a page that still overlaps the client area.
        // With no pages there is no group and no page.
        if (FirstVisiblePage == -1)
        {
            return -1;
        }
        // With no remembered page, GetPageAt chooses the page of the group whose bounds lie
        // closest to the client origin.
        if (pageNumber == -1)
        {
			pageNumber = GetPageAt(new JalveVex.Framework.Drawing.Vector(0,0));
        }
        else
            if (pageNumber >= FirstVisiblePage && pageNumber < FirstVisiblePage + VerticalPageCount * HorizontalPageCount)
            {
                // A page of the shown group is kept while its screen bounds overlap the client
                // rectangle; an empty intersection means it has scrolled fully out.
                JalveVex.Framework.Drawing.VectorRectangle pageBounds = GetPageBounds(pageNumber);
                JalveVex.Framework.Drawing.VectorRectangle bounds = new JalveVex.Framework.Drawing.VectorRectangle(new JalveVex.Framework.Drawing.Vector(0, 0), Manager.ClientSize);

                if ((pageBounds & bounds) == JalveVex.Framework.Drawing.VectorRectangle.Empty)
                {
                    // For each offset i the page i ahead is tried first, then the page i behind,
                    // both limited to the shown group; a page that overlaps the client area moves
                    // pageNumber, and later offsets are counted from the moved page.
                    for (int i = 1; i < VerticalPageCount * HorizontalPageCount; i++)
                    {
                        if (pageNumber + i >= FirstVisiblePage && pageNumber + i < FirstVisiblePage + VerticalPageCount * HorizontalPageCount && pageNumber + i < Document.Pages.Count && (GetPageBounds(pageNumber + i) & bounds) != JalveVex.Framework.Drawing.VectorRectangle.Empty)
                        {
                            pageNumber += i;
                        }
                        else
                            if (pageNumber - i >= FirstVisiblePage && pageNumber - i < FirstVisiblePage + VerticalPageCount * HorizontalPageCount && (GetPageBounds(pageNumber - i) & bounds) != JalveVex.Framework.Drawing.VectorRectangle.Empty)
                            {
                                pageNumber -= i;
                            }
                    }
                }
            }
            else
                pageNumber = GetPageAt(new JalveVex.Framework.Drawing.Vector(0, 0));

        // A remembered page outside the shown group is replaced by the page nearest the client
        // origin; every result is stored back in pageNumber, so reading the property can change
        // state.
        return pageNumber;

      }
        set
        {
            // Comparing against the getter lets it settle the cached page first, so assigning the
            // page already current does nothing.
            if (PageNumber != value)
            {
                // Any existing index is allowed, and -1 only while the document is empty.
                if (value >= Document.Pages.Count || value < -1 || (value == -1 && Document.Pages.Count != 0))
                {
                    throw new ArgumentException("Invalid page number");
                }
                // The group that holds the page is shown when it is not shown already.
                if (value / (HorizontalPageCount * VerticalPageCount) != GroupNumber)
                {
                    // Selects the group value / (HorizontalPageCount * VerticalPageCount): with 6
                    // pages per group, page 13 selects group 2, which starts at page 12. This must
                    // come before GetPageBounds, which throws for pages outside the shown group.
                    FirstVisiblePage = value;
                }
                pageNumber = value;

                // The bounds are taken after the group switch, so they place the page within the
                // new layout at the current Origin.
                JalveVex.Framework.Drawing.VectorRectangle pageBounds = GetPageBounds(pageNumber);


                Manager.BeginUpdate();
                Origin = pageBounds.Location;
                Manager.Invalidate();
				Manager.UpdateView();
                Manager.EndUpdate();
            }
        }
    }

    protected override JalveVex.Framework.Drawing.Vector VisibleAreaSizeToScreen
    {
      get
      {
          JalveVex.Framework.Drawing.Vector size = JalveVex.Framework.Drawing.Vector.Empty;
        for (int rowIndex = 0; rowIndex < VerticalPageCount; rowIndex++)
        {
          // A last group that is not full can leave rows empty; the first empty row ends the sum,
          // since the rows after it are empty too.
          if (GetPageCountInRow(rowIndex) == 0)
          {
            break;
          }
          JalveVex.Framework.Drawing.Vector rowSize = GetRowSize(rowIndex);
          // Width is the widest row including the minMargin gaps between its pages, height the sum
          // of row heights plus one minMargin between consecutive rows. At scale 1 with margin 10,
          // a full 2 by 2 group of 100 by 150 pages gives width 200 + 10 = 210 and height 150 +
          // 150 + 10 = 310.
          size = new JalveVex.Framework.Drawing.Vector(
            Math.Max(size.Width, ScaleToScreen(rowSize.Width) + minMargin * Math.Max(0, GetPageCountInRow(rowIndex) - 1)),
            size.Height + ScaleToScreen(rowSize.Height) + (rowIndex > 0 ? minMargin : 0));
        }
        return size;
      }
    }

    protected override JalveVex.Framework.Drawing.Vector VisibleAreaSize
    {
      get
      {
          JalveVex.Framework.Drawing.Vector size = JalveVex.Framework.Drawing.Vector.Empty;
        for (int rowIndex = 0; rowIndex < VerticalPageCount; rowIndex++)
        {
          if (GetPageCountInRow(rowIndex) == 0)
          {
            break;
          }
          JalveVex.Framework.Drawing.Vector rowSize = GetRowSize(rowIndex);
          // Same sum as VisibleAreaSizeToScreen, but the row sizes stay in document units; in
          // both, the margins are added as they stand.
          size = new JalveVex.Framework.Drawing.Vector(
            Math.Max(size.Width, rowSize.Width+ minMargin * Math.Max(0, GetPageCountInRow(rowIndex) - 1)),
            size.Height + rowSize.Height + (rowIndex > 0 ? minMargin : 0));
        }
        return size;
      }
    }

    public override IElementCollection GetIncludingElements(JalveVex.Framework.Drawing.VectorRectangle bounds)
    {
        throw new NotImplementedException();
    }

    public override JalveVex.Framework.Drawing.Vector ToElement(IElement element, JalveVex.Framework.Drawing.Vector point)
    {
        throw new NotImplementedException();
    }

	protected override JalveVex.Framework.Drawing.VectorRectangle GetVisibleRegion(PageInvalidateEventArgs args)
	{
		return default(VectorRectangle);
	}

	private int GetPageAt(JalveVex.Framework.Drawing.Vector p)
	{
		// Starts from the group's first page, so a shown group is required; GetPageBounds throws
		// when FirstVisiblePage is -1.
		int pageIndex = FirstVisiblePage;
		double distance =  GetPageBounds(pageIndex).GetDistance(p);
		// The loop covers the pages of the group; a last group that is not full has fewer.
		for(int i = FirstVisiblePage + 1; i < FirstVisiblePage + HorizontalPageCount * VerticalPageCount && i < Document.Pages.Count; i++)
		{
			 double distance1 = GetPageBounds(i).GetDistance(p);
			 // The strict comparison keeps the lower index when two pages are equally far away.
			 if(distance1 < distance)
			 {
				 pageIndex = i;
				 distance = distance1;
			 }
		}
		return pageIndex;
	}


    public override JalveVex.Framework.Drawing.Vector ToView(IElement element, JalveVex.Framework.Drawing.Vector point)
    {
        // The parent chain is climbed to its topmost ancestor, which is then looked up among the
        // document's pages.
        ICompositeElement page = element.Parent;

        if (page != null)
        {
            while (page.Parent != null)
            {
                page = page.Parent;
            }
        }

        int pageIndex = Document.Pages.IndexOf(page);

        // Only pages of the shown group have screen bounds, so elements on any other page are
        // refused.
        if (FirstVisiblePage == -1 || pageIndex < FirstVisiblePage || pageIndex >= FirstVisiblePage + VerticalPageCount * HorizontalPageCount)
		{
			throw new ArgumentException("Unknown element");
		}

        // The point is scaled to screen units and offset by the page's screen corner.
        return ScaleToScreen(point) + GetPageBounds(pageIndex).Location;
    }

    private JalveVex.Framework.Drawing.VectorRectangle GetPageBounds(int index)
    {
      // Valid indexes belong to the shown group and exist in the document; the last group can hold
      // fewer pages than the grid.
      if (index < FirstVisiblePage || index >= FirstVisiblePage + VerticalPageCount * HorizontalPageCount
        || index >= Document.Pages.Count || index < 0)
      {
        throw new ArgumentException("Incorrect index");
      }

      // Worked example: a 2 by 2 grid at scale 1, minMargin 10, Origin (20, 20), pages 0 to 2
      // sized 100 by 150 and page 3 sized 100 by 100; index 3 lies in row (3 - 0) / 2 = 1.
      int row = (index - FirstVisiblePage) / HorizontalPageCount;

      JalveVex.Framework.Drawing.Vector orig = Origin;

      double y = orig.Y;

      for (int i = 0; i < row; i++)
      {
        // Each earlier row adds its height plus one margin: y = 20 + 150 + 10 = 180.
        y += ScaleToScreen(GetRowSize(i).Height) + minMargin;
      }

        // The row's scaled width plus its inner gaps: 200 + 10 = 210 wide, and 150 high because
        // the row takes its tallest page.
        JalveVex.Framework.Drawing.Vector rowSize = ScaleToScreen(GetRowSize(row)) + new JalveVex.Framework.Drawing.Vector(minMargin * Math.Max(0, GetPageCountInRow(row) - 1), 0);

      JalveVex.Framework.Drawing.Vector visibleSize = VisibleAreaSizeToScreen;

      // Centres the row in the widest row's width: (210 - 210) / 2 leaves x at 20.
      double x = orig.X + (visibleSize.Width - rowSize.Width)/ 2;

      // Centres the page vertically in its row: (150 - 100) / 2 moves y to 205.
      y += (rowSize.Height - ScaleToScreen((Document.Pages[index] as IPage).PageSize.Height))/2;

      for (int i = FirstVisiblePage + row * HorizontalPageCount; i < index; i++)
      {
        // Each page to its left in the same row adds its width plus a margin: x = 20 + 100 + 10 =
        // 130, so page 3 lands at (130, 205), sized 100 by 100.
        x += ScaleToScreen((Document.Pages[i] as IPage).PageSize.Width) + minMargin;
      }

      return new JalveVex.Framework.Drawing.VectorRectangle(new JalveVex.Framework.Drawing.Vector(x, y), ScaleToScreen((Document.Pages[index] as IPage).PageSize));
    }

    public override IElement GetElementAt(JalveVex.Framework.Drawing.Vector point)
    {
      if (FirstVisiblePage != -1)
      {
        for (int i = FirstVisiblePage; i < FirstVisiblePage + HorizontalPageCount * VerticalPageCount && i < Document.Pages.Count; i++)
        {
          JalveVex.Framework.Drawing.VectorRectangle pageBounds = GetPageBounds(i);
          // The first page whose bounds contain the point wins; the point is made relative to that
          // page's corner and scaled back to document units before the page's own hit test.
          if (pageBounds.Contains(point))
          {
            return (Document.Pages[i] as IPage).GetElementAt(ScaleFromScreen(point - pageBounds.Location));
          }
        }
      }

      // Reached when there are no pages, and for points in the margins or outside the grid.
      return null;
    }

    public override void Paint(PaintArguments args)
    {
      if (FirstVisiblePage != -1)
      {
        // Repeats GetPageBounds' layout row by row, carrying x and y forward instead of
        // recomputing each page from the top.
        JalveVex.Framework.Drawing.Vector viewSize = VisibleAreaSizeToScreen;
        JalveVex.Framework.Drawing.Vector orig = Origin;
        double y = orig.Y;
        for (int row = 0; row < VerticalPageCount; row++)
        {
            JalveVex.Framework.Drawing.Vector rowSize = ScaleToScreen(GetRowSize(row)) + new JalveVex.Framework.Drawing.Vector(minMargin * Math.Max(0, GetPageCountInRow(row) - 1), 0);
          double x = orig.X + (viewSize.Width - rowSize.Width) / 2;
          for (int column = 0; column < HorizontalPageCount; column++)
          {
            if (FirstVisiblePage + row * HorizontalPageCount + column < Document.Pages.Count)
            {
              IPage page = (IPage)Document.Pages[FirstVisiblePage + row * HorizontalPageCount + column];

                JalveVex.Framework.Drawing.Vector pageSize = ScaleToScreen(page.PageSize);
                VectorRectangle dest = new VectorRectangle(x, y + (rowSize.Height - pageSize.Height)/2, pageSize.Width, pageSize.Height);

                JalveVex.Framework.Drawing.VectorRectangle clipRectangle = dest & args.ClipRectangle;
                // An empty clip rectangle is treated as a request to paint everything, so every
                // page of the group is drawn in that case.
                if (clipRectangle != JalveVex.Framework.Drawing.VectorRectangle.Empty || args.ClipRectangle == JalveVex.Framework.Drawing.VectorRectangle.Empty)
                {


                    using (System.Drawing.Drawing2D.Matrix changeMatrix = new System.Drawing.Drawing2D.Matrix())
                    {
                        // The matrix moves to the page's screen corner and applies the zoom, so
                        // the white fill, the border and the page content below are given in
                        // document units.
                        changeMatrix.Translate((float)dest.X, (float)dest.Y);
                        changeMatrix.Scale((float)Zoom.Scale, (float)Zoom.Scale);

                        args.Stream.BeginGroup();
                        args.Stream.Transform(changeMatrix);

                        args.Stream.FillRectangle(Color.White,
                            new VectorRectangle(0, 0, page.PageSize.Width, page.PageSize.Height));
                        args.Stream.DrawRectangle(new SimpleStroke(LineStyle.Solid, Color.Black, ScaleFromScreen(1 * DocumentDPI / ScreenDPI)),
                            new VectorRectangle(0, 0, page.PageSize.Width, page.PageSize.Height));
                        // The page receives the clipped area moved to its own corner and scaled
                        // back to document units.
                        page.Paint(new PaintArguments( args.Stream,
                            ScaleFromScreen(new VectorRectangle(clipRectangle.Location - dest.Location, clipRectangle.Size))));

                        args.Stream.EndGroup();
                    }
                }

            
                // The next column starts after this page's scaled width and one margin.
                x += pageSize.Width + minMargin;
              
            }
            else
            {
              // Cells follow page order through the grid, so the first missing page means every
              // later cell is empty too.
              return;
            }
          }
          // The next row starts below this row's tallest page and one margin.
          y += rowSize.Height + minMargin;
        }
      }
    }

    public override void EnsureVisible(IElement element)
    {
      ICompositeElement page = element.Parent;

     
        // Climbs from the element's parent to its topmost ancestor; an element without a parent
        // leaves page null, and nothing is scrolled.
        while (page != null && page.Parent != null)
        {
            page = page.Parent;
        }



      if (page != null)
      {
        Manager.BeginUpdate();

        try
        {        

        // Switching PageNumber also switches the group and moves the origin, which must happen
        // before the element's screen bounds are measured.
        for (int i = 0; i < Document.Pages.Count; i++)
        {
          if (Document.Pages[i] == page)
          {
            if (PageNumber == i)
            {
              break;
            }
            PageNumber = i;
            break;
          }
        }


        JalveVex.Framework.Drawing.Vector newOrigin = Origin;
        

        JalveVex.Framework.Drawing.VectorRectangle visibleBounds = new JalveVex.Framework.Drawing.VectorRectangle(0, 0, Manager.ClientSize.Width, Manager.ClientSize.Height);

        JalveVex.Framework.Drawing.VectorRectangle elementBounds = ScaleToScreen(element.GetBoundedBox());


        // The element's box is scaled to screen units and offset by its page's screen corner.
        elementBounds.Location = elementBounds.Location + GetPageBounds(PageNumber).Location;


        // With a client height of 500 and an element bottom at 520, the origin moves up by 20.
        // Bottom is tested before top and right before left, so an element larger than the client
        // is aligned by its bottom and right edges.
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

    protected override JalveVex.Framework.Drawing.Vector ReCalculateOrigin(JalveVex.Framework.Drawing.Vector value)
    {
      // With no group the layout is empty, and the origin rests one margin in from each edge.
      if (GroupNumber == -1)
      {
          return new JalveVex.Framework.Drawing.Vector(minMargin, minMargin);
      }

      JalveVex.Framework.Drawing.Vector newOrigin = value;

      // Content that fits with a margin on both sides is centred: with a client height of 500 and
      // content of 310, Y = (500 - 310) / 2 = 95.
      if (VisibleAreaSizeToScreen.Height <= Manager.ClientSize.Height - 2 * minMargin)
      {
        newOrigin.Y = (Manager.ClientSize.Height - VisibleAreaSizeToScreen.Height) / 2;
      }
      else
          if (newOrigin.Y > minMargin)
          {
            // Taller content may leave at most minMargin above it; otherwise a gap wider than
            // minMargin below it is closed by setting the origin from the client height.
            newOrigin.Y = minMargin;
          }
          else
              if (Manager.ClientSize.Height - (newOrigin.Y + VisibleAreaSizeToScreen.Height) > minMargin)
              {
                newOrigin.Y = Manager.ClientSize.Height - (VisibleAreaSizeToScreen.Y + minMargin);
              }

      // The horizontal axis follows the same three cases: centre, clamp the left gap, then close
      // the right gap.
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
              if (Manager.ClientSize.Width - (newOrigin.X + VisibleAreaSizeToScreen.Width) > minMargin)
              {
                newOrigin.X = Manager.ClientSize.Width - (VisibleAreaSizeToScreen.X + minMargin);
              }

      return newOrigin;
    }

    private int GetPageCountInRow(int row)
    {
      // Rows outside the grid throw.
      if(row >= VerticalPageCount || row < 0)
      {
        throw new ArgumentException("Invalid row index");
      }
      if (FirstVisiblePage != -1)
      {
        // The pages left from the row's first index, clamped between 0 and HorizontalPageCount:
        // with 10 pages in a 2 by 2 grid, group 2 (first page 8) gives 2 for row 0 and max(10 -
        // 10, 0) = 0 for row 1.
        return Math.Min(Math.Max(Document.Pages.Count - (FirstVisiblePage + row * HorizontalPageCount), 0), HorizontalPageCount);
      }
      return 0;
    }

    private JalveVex.Framework.Drawing.Vector GetRowSize(int row)
    {
      if (row >= VerticalPageCount || row < 0)
      {
        throw new ArgumentException("Invalid row index");
      }

      int firstPage = FirstVisiblePage;

      if (firstPage != -1)
      {
        firstPage += row * HorizontalPageCount;
          JalveVex.Framework.Drawing.Vector rowSize = JalveVex.Framework.Drawing.Vector.Empty;
        // Width is the sum of the row's page widths and height its tallest page, in document
        // units; an empty row or no group yields Vector.Empty.
        for (int i = firstPage;  i < Document.Pages.Count && i < firstPage + HorizontalPageCount; i++)
        {
          rowSize = new JalveVex.Framework.Drawing.Vector(rowSize.Width + (Document.Pages[i] as IPage).PageSize.Width,
            Math.Max(rowSize.Height, (Document.Pages[i] as IPage).PageSize.Height));
        }
        return rowSize;
      }
      return JalveVex.Framework.Drawing.Vector.Empty;
    }

    public override double HRulerViewSize
    {
        get
        {
            // The rulers follow the current page: its scaled size, and its screen corner taken
            // from GetPageBounds.
            if (PageNumber != -1)
            {
                return ScaleToScreen((Document.Pages[PageNumber] as IPage).PageSize.Width);
            }
            return 0;
        }
    }

    public override double HRulerViewLocation
    {
        get
        {
            if (PageNumber != -1)
            {
                return GetPageBounds(PageNumber).Location.X;
            }
            return 0;
        }
    }

    public override double VRulerViewLocation
    {
        get
        {
            if (PageNumber != -1)
            {
                return GetPageBounds(PageNumber).Location.Y;
            };
            return 0;
        }
    }

    public override double VRulerViewSize
    {
        get
        {
            if (PageNumber != -1)
            {
                return ScaleToScreen((Document.Pages[PageNumber] as IPage).PageSize.Height);
            };
            return 0;
        }
    }

    private void Document_Invalidated(object sender, PageInvalidateEventArgs args)
    {

    }


	}
}
