using System;
using System.Collections;
using System.Globalization;
using JalveVex.Framework.Drawing;

namespace JalveVex.Framework.Model
{
	/// <summary>
	/// A document of pages that the views show.
	/// </summary>
	public interface IDocument
	{
		IList Pages
		{
			get;
		}

		event PageInvalidateEventHandler Invalidated;
	}

	/// <summary>
	/// A page: the root element of its elements.
	/// </summary>
	public interface IPage : IElement
	{
		Vector PageSize
		{
			get;
		}
	}

	/// <summary>
	/// An element with a bookmark ("#name" ones make the contents), a hyperlink (a bookmark or an
	/// address), a tooltip, and text to find.
	/// </summary>
	public interface IDocumentElement : IElement
	{
		string Bookmark
		{
			get;
		}

		string Hyperlink
		{
			get;
		}

		string Tooltip
		{
			get;
		}

		bool FindText(string text, CompareOptions options);
	}

	/// <summary>
	/// An element whose children lie in coordinates of their own.
	/// </summary>
	public interface ITransformElement : IElement
	{
		Vector TransformToElement(Vector point);
		Vector TransformFromElement(Vector point);
	}

	/// <summary>
	/// The root of an element tree, which tells when a part of it needs repainting.
	/// </summary>
	public interface IRootElement : IElement
	{
		event InvalidateEventHandler Invalidated;
	}

	public delegate void InvalidateEventHandler(object sender, InvalidateEventArgs e);

	public class InvalidateEventArgs : EventArgs
	{
		private VectorRectangle rectangle;

		public InvalidateEventArgs(VectorRectangle rectangle)
		{
			this.rectangle = rectangle;
		}

		public VectorRectangle Rectangle
		{
			get
			{
				return rectangle;
			}
		}
	}

	public class IElementCollection : ArrayList
	{
	}

	public enum PageInvalidationMode
	{
		PageAdded,
		PageRemoved,
		PageSizeChanged,
		RegionInvalidation
	}

	public delegate void PageInvalidateEventHandler(object sender, PageInvalidateEventArgs args);

	/// <summary>
	/// What changed in a document: a page added, removed or resized, or a region of a page.
	/// </summary>
	public class PageInvalidateEventArgs : EventArgs
	{
		private PageInvalidationMode mode;
		private int pageIndex;
		private VectorRectangle region;

		public PageInvalidateEventArgs(PageInvalidationMode mode, int pageIndex, VectorRectangle region)
		{
			this.mode = mode;
			this.pageIndex = pageIndex;
			this.region = region;
		}

		public PageInvalidationMode Mode
		{
			get
			{
				return mode;
			}
		}

		public int PageIndex
		{
			get
			{
				return pageIndex;
			}
		}

		public VectorRectangle Region
		{
			get
			{
				return region;
			}
		}
	}

	public delegate void PropertyEventHandler(object sender, PropertyEventArgs args);

	public class PropertyEventArgs : EventArgs
	{
		public static readonly new PropertyEventArgs Empty = new PropertyEventArgs();
	}
}
