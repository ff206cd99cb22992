using JalveVex.Framework.Drawing;

namespace JalveVex.Framework.Model.Viewing
{
	/// <summary>
	/// Pages stacked from the origin, the page gap between them, each centred in the widest.
	/// </summary>
	public partial class ContinuedPageView
	{
		public ContinuedPageView(IDocument document, ViewManager manager) : base(document, manager)
		{
			pageGap = 2 * minMargin;
			CalculateWholeSize();
			Document.Invalidated += document_Invalidated;
		}

		public override IElementCollection GetIncludingElements(VectorRectangle bounds)
		{
			IElementCollection list = new IElementCollection();
			foreach (IPage page in Document.Pages)
				FindIntersectingElements(list, bounds, page);
			return list;
		}

		/// <summary>
		/// wholeSize: the widest page by the sum of the page heights; maxPageSize: the widest by the
		/// highest.
		/// </summary>
		void CalculateWholeSize()
		{
			wholeSize = Vector.Empty;
			maxPageSize = Vector.Empty;
			foreach (IPage page in Document.Pages)
			{
				wholeSize = new Vector(System.Math.Max(wholeSize.Width, page.PageSize.Width), wholeSize.Height + page.PageSize.Height);
				maxPageSize = new Vector(System.Math.Max(maxPageSize.Width, page.PageSize.Width), System.Math.Max(maxPageSize.Height, page.PageSize.Height));
			}
		}

		/// <summary>
		/// Moves the current bound to the screen place of the page that follows.
		/// </summary>
		void MoveNextBound(IPage page)
		{
			Vector size = ScaleToScreen(page.PageSize);
			currentBound = new VectorRectangle(pageTop.X + (ScaleToScreen(wholeSize.Width) - size.Width) / 2, pageTop.Y, size.Width, size.Height);
			pageTop.Y += size.Height + pageGap;
		}
	}
}
