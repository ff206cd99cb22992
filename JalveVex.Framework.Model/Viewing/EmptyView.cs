/*
 * Placeholder view with no content: conversions and bounds return zero values, hit tests return
 * null, and painting, panning and zooming do nothing.
 */
using System.Windows;
using JalveVex.Framework.Drawing;
using System.Drawing.Drawing2D;

namespace JalveVex.Framework.Model.Viewing
{
	/// <summary>
	/// Элемент вида, который ничего не отображает.
	/// </summary>
	[ExcludeDocumentation]
	public class EmptyView : JalveVex.Framework.Model.Viewing.View
	{
		public EmptyView(JalveVex.Framework.Model.Viewing.ViewManager manager) : base(manager)
		{
		}

		#region IElementView

		public override IElementCollection GetIncludingElements(VectorRectangle bounds)
		{
			// Returns null rather than an empty collection, so callers must check for null.
			return null;
		}

		public override VectorRectangle GetElementBounds(IElement element)
		{
			// Returns a zero-size rectangle for every element, since nothing is laid out.
			return new VectorRectangle();
		}

		public override Vector ToView(IElement element, Vector point)
		{
			return new Vector();
		}

		public override Vector ToElement(IElement element, Vector point)
		{
			return new Vector();
		}

		protected override Vector LocationToScreen
		{
			get
			{
				return Vector.Empty;
			}
		}

		public override void Paint(PaintArguments args)
		{
			return;
		}

		public override IElement GetElementAt(Vector point)
		{
			return null;
		}

		public override void EnsureVisible(IElement element)
		{
			return;
		}

		protected override Vector VisibleAreaSizeToScreen
		{
			get
			{
				return Vector.Empty;
			}
		}
		#endregion

		#region Масштабирование и прокрутка вида

		public override void PanView(Vector dv)
		{
		}

		public override void ZoomRegion(VectorRectangle rect)
		{
		}

		public override void ChangeZoom(Vector center, double scale)
		{
		}

        protected override Vector ReCalculateOrigin(Vector value)
        {
            // Holds the origin at Empty whatever value is set.
            return Vector.Empty;
        }
		#endregion
	}

}
