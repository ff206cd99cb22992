using System.Collections;
using JalveVex.Framework.Drawing;

namespace JalveVex.Framework
{
	/// <summary>
	/// A drawable element of a document, in the coordinates of its parent.
	/// </summary>
	public interface IElement
	{
		ICompositeElement Parent
		{
			get;
		}

		VectorRectangle GetBoundedBox();

		/// <summary>
		/// The element at the point, or null.
		/// </summary>
		IElement GetElementAt(Vector point);

		void Paint(PaintArguments args);
	}

	/// <summary>
	/// An element that holds others.
	/// </summary>
	public interface ICompositeElement : IElement
	{
		IList Elements
		{
			get;
		}
	}

	/// <summary>
	/// Where to paint: the stream and the part that needs painting (Empty for all of it).
	/// </summary>
	public class PaintArguments
	{
		private GraphicStream stream;
		private VectorRectangle clipRectangle;

		public PaintArguments(GraphicStream stream, VectorRectangle clipRectangle)
		{
			this.stream = stream;
			this.clipRectangle = clipRectangle;
		}

		public GraphicStream Stream
		{
			get
			{
				return stream;
			}
		}

		public VectorRectangle ClipRectangle
		{
			get
			{
				return clipRectangle;
			}
		}
	}
}
