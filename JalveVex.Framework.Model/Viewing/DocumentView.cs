/*
 * Adds text search, bookmark lookup and a contents list to a view of a multi-page document.
 * FindFirst scans pages in the requested direction and stops at the first page with any match.
 * CopyElements sorts that page's matches by their view-space position, and the top or bottom match
 * becomes current. The view turns to that page and scrolls the match into view. FindNext walks
 * that sorted list and moves on to neighbouring pages once the list runs out, so it depends on the
 * state left by FindFirst. Page changes and scrolling are wrapped in Manager.BeginUpdate/EndUpdate
 * and followed by Invalidate.
 */
using System;
using System.Collections;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Model.ToolAreas;

namespace JalveVex.Framework.Model.Viewing
{
	[ExcludeDocumentation]
	public abstract class DocumentView : View
	{
		private IDocument document;
		
		abstract public int PageNumber
		{
			get;
			set;
		}
		/// <summary>
		/// Holds the matches of exactly one page, the one in currentElementPage, with the matched
		/// elements as values. It is replaced only when another page yields matches.
		/// </summary>
		private SortedList currentPageElements = new SortedList();
		/// <summary>
		/// -1 means either no search has run or the last FindFirst found nothing; FindNext throws
		/// in that state.
		/// </summary>
		private int currentElementPage = -1;
		private IDocumentElement currentElement = null;

		abstract protected Vector VisibleAreaSize
		{
			get;
		}
		protected DocumentView(IDocument document, ViewManager manager) : base(manager)
		{
			this.document = document;
			// Runs after the base constructor has set both DPIs, so this scales 4 by their ratio.
			// For example, DocumentDPI 72 and ScreenDPI 96 give 3.
			minMargin = 4*this.DocumentDPI/this.ScreenDPI;
		}

		public IDocument Document
		{
			get
			{
				return document;
			}
		}

		protected virtual Vector MaxPageSize
		{
			get
			{
				return Vector.Empty;
			}
		}

		abstract protected VectorRectangle GetVisibleRegion(PageInvalidateEventArgs args);

		protected void CopyElements(ArrayList from, SortedList to)
		{
			foreach (IElement el in from)
			{
				// Matches are keyed by their view-space Y, then by the order they were found, so the
				// list is ordered top to bottom and two matches may share a top coordinate.
				to.Add(Tuple.Create(ToView(el, el.GetBoundedBox().Location).Y, to.Count), el);
			}
		}
		/// <summary>
		/// Depth-first: a composite's children are searched and added before the composite itself
		/// is tested as a document element. Every match on the page is collected, not just the
		/// first.
		/// </summary>
		protected void FindText(FindTextArgument args, ICompositeElement composite, ArrayList elements)
		{
			foreach (IElement element in composite.Elements)
			{
				if (element is ICompositeElement)
				{
					FindText(args, element as ICompositeElement, elements);
				}
				if (element is IDocumentElement)
				{
					if ((element as IDocumentElement).FindText(args.FindText, args.Options))
					{
						elements.Add(element);
					}
				}
			}
		}
		protected int CurrentElementPage
		{
			get
			{
				return currentElementPage;
			}
		}
		protected IDocumentElement CurrentElement
		{
			get
			{
				return currentElement;
			}
		}

		/// <summary>
		/// Clears all search state first. Down takes the lowest-numbered page with matches; Up
		/// takes the highest. If no page matches, the state stays cleared and null is returned, so
		/// a following FindNext throws.
		/// </summary>
		public IDocumentElement FindFirst(FindTextArgument args)
		{
			Manager.BeginUpdate();
			currentPageElements.Clear();
			currentElementPage = -1;
			currentElement = null;

			if (args.FindDirection == FindDirection.Down)
			{
				for (int i=0; i<Document.Pages.Count; i++)
				{
					ICompositeElement page = Document.Pages[i] as ICompositeElement;
					ArrayList elements = new ArrayList();
					if (page != null)
					{
						FindText(args, page, elements);
					}
					if (elements.Count > 0)
					{
						PageNumber = i;
						CopyElements(elements, currentPageElements);
						currentElementPage = i;
						// Index 0 holds the smallest key, which is the topmost match on the page.
						currentElement = currentPageElements.GetByIndex(0) as IDocumentElement;
						EnsureVisible(currentElement);
						Manager.Invalidate();
						Manager.EndUpdate();
						return currentElement;
					}
				}
			}
			else
			{
				for (int i=Document.Pages.Count-1; i>=0; i--)
				{
					ICompositeElement page = Document.Pages[i] as ICompositeElement;
					ArrayList elements = new ArrayList();
					if (page!=null)
					{
						FindText(args, page, elements);
					}
					if (elements.Count > 0)
					{
						PageNumber = i;
						CopyElements(elements, currentPageElements);
						currentElementPage = i;
						// Searching upward starts from the last key, which is the bottommost
						// match.
						currentElement = currentPageElements.GetByIndex(currentPageElements.Count-1) as IDocumentElement;
						EnsureVisible(currentElement);
						Manager.Invalidate();
						Manager.EndUpdate();
						return currentElement;
					}
				}
			}
			Manager.Invalidate();
			Manager.EndUpdate();
			return null;
		}

		public IDocumentElement FindNext(FindTextArgument args)
		{
			if (currentElementPage == -1)
			{
				throw new System.ApplicationException("Unknown element");
			}

			// Locates the current element by value, then steps one place in the search direction
			// within the same page.
			int index = currentPageElements.IndexOfValue(currentElement);
			if (args.FindDirection == FindDirection.Down)
			{
				index++;
			}
			else
			{
				index--;
			}
			// While still inside this page's list, only the selection moves; PageNumber and the
			// list stay as they are.
			if ((index<currentPageElements.Count)&&(index>=0))
			{
				currentElement = currentPageElements.GetByIndex(index) as IDocumentElement;
				Manager.BeginUpdate();
				EnsureVisible(currentElement);
				Manager.Invalidate();
				Manager.EndUpdate();
				return currentElement;
			}
			else
			{
				if (args.FindDirection == FindDirection.Down)
				{
					// Resumes on the page after the current one. The old match list is cleared
					// only once a page with matches is found.
					for (int i=currentElementPage+1; i<Document.Pages.Count; i++)
					{
						ICompositeElement page = Document.Pages[i] as ICompositeElement;
						ArrayList elements = new ArrayList();
						if (page!=null)
						{
							FindText(args, page, elements);
						}
						if (elements.Count > 0)
						{
							PageNumber = i;
							currentPageElements.Clear();
							CopyElements(elements, currentPageElements);
							currentElementPage = i;
							currentElement = currentPageElements.GetByIndex(0) as IDocumentElement;
							Manager.BeginUpdate();
							EnsureVisible(currentElement);
							Manager.Invalidate();
							Manager.EndUpdate();
							return currentElement;
						}
					}
				}
				else
				{
					// Mirror of the downward case: walks earlier pages and selects the bottommost
					// match of the first page that has any.
					for (int i=currentElementPage-1; i>=0; i--)
					{
						ICompositeElement page = Document.Pages[i] as ICompositeElement;
						ArrayList elements = new ArrayList();
						if (page!=null)
						{
							FindText(args, page, elements);
						}
						if (elements.Count > 0)
						{
							PageNumber = i;
							currentPageElements.Clear();
							CopyElements(elements, currentPageElements);
							currentElementPage = i;
							currentElement = currentPageElements.GetByIndex(currentPageElements.Count-1) as IDocumentElement;
							Manager.BeginUpdate();
							EnsureVisible(currentElement);
							Manager.Invalidate();
							Manager.EndUpdate();
							return currentElement;
						}
					}
				}
			}
			// Null when there are no further matches in that direction. The current page, element
			// and the page's match list are left unchanged.
			return null;
		}
		/// <summary>
		/// Should find a bookmark element in the document
		/// </summary>
		/// <param name="bookmark"></param>
		/// <returns></returns>
		public override IDocumentElement FindBookmark(string bookmark)
		{
			// Pages are tried in order and the first hit wins. A page that is a document element
			// is compared before its children are searched recursively.
			IDocumentElement e = null;
			foreach (IPage page in Document.Pages)
			{
				// A page that is itself an IDocumentElement is returned when its bookmark matches.
				IDocumentElement de = page as IDocumentElement;
				if (de!=null && de.Bookmark==bookmark)
				{
					e = de;
					break;
				}
				ICompositeElement ce = page as ICompositeElement;
				if (ce!=null)
				{
					e = FindBookmark(bookmark, ce);
				}
				if (e!=null)
				{
					break;
				}
			}
			return e;
		}
		/// <summary>
		/// Pages that are not composite add nothing. Entries keep page order and, within a page,
		/// depth-first order.
		/// </summary>
		public override System.Collections.ArrayList GetContents()
		{
			ArrayList list = new ArrayList();
			foreach (IPage page in Document.Pages)
			{
				ICompositeElement ce = page as ICompositeElement;
				if (ce!=null)
				{
					FillContentsList(ce, list);
				}
			}
			return list;
		}
	}
}
