/*
 * Shows a single element, framed by its bounding box. Origin starts at minus the box location, so
 * the box's top-left sits at the client's top-left, and ReCalculateOrigin keeps the element pinned
 * left and top when it fits. Points map between element and screen through the ancestors'
 * transforms, the zoom scale and Origin, and both directions require the element's root to be the
 * viewed element. Paint sets up the origin and scale transform and hands the drawing to the
 * overridable PaintContent.
 */
using System;
using System.Windows;
using System.Drawing;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Model.Design;
using System.Drawing.Drawing2D;
using System.Collections;

namespace JalveVex.Framework.Model.Viewing
{
	/// <summary>
	/// Базовый класс для вида, отображающего один элемент.
	/// </summary>
	/// <remarks>По умолчанию элемент вписывается в окно вида.</remarks>
	[ExcludeDocumentation]
	public class ElementView : JalveVex.Framework.Model.Viewing.View
	{
		IElement element;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="element">Элемент, который отображает вид.</param>
		/// <param name="manager">Используемый менеджер вида.</param>
		public ElementView(JalveVex.Framework.Model.Design.IElement element, JalveVex.Framework.Model.Viewing.ViewManager manager) : base(manager)
		{
			this.element = element;
			// Only an IRootElement is listened to; its Invalidated event repaints the changed
			// rectangle.
			if (element is IRootElement)
				((IRootElement)element).Invalidated += new InvalidateEventHandler(ElementView_Invalidated);
			Origin = -element.GetBoundedBox().Location;
		}

		#region Properties

		/// <summary>
		/// Gives the box location in screen units; the ruler properties add Origin to it.
		/// </summary>
		protected override Vector LocationToScreen
		{
			get
			{
				return ScaleToScreen(Element.GetBoundedBox().Location);
			}
		}

		protected override Vector VisibleAreaSizeToScreen
		{
			get
			{
				return ScaleToScreen(Element.GetBoundedBox().Size);
			}
		}

		public IElement Element
		{
			get
			{
				return element;
			}
		}

		public override double HRulerViewLocation
		{
			get
			{
				return LocationToScreen.X + Origin.X;
			}
		}

		public override double HRulerViewSize
		{
			get
			{
				return VisibleAreaSizeToScreen.X;
			}
		}

		public override double VRulerViewLocation
		{
			get
			{
				return LocationToScreen.Y + Origin.Y;
			}
		}

		public override double VRulerViewSize
		{
			get
			{
				return VisibleAreaSizeToScreen.Y;
			}
		}
		#endregion

		#region Методы

		public override IElementCollection GetIncludingElements(VectorRectangle bounds)
		{
			IElementCollection result = new IElementCollection();
			FindIntersectingElements(result, bounds, Element);
			return result;
		}

		public override bool IsVisible(IElement e)
		{
			// The box corners go through ToView, so the test is in client pixels, and any overlap
			// with the client rectangle counts as visible.
			VectorRectangle bbx = e.GetBoundedBox();
			Vector tl = ToView(e, bbx.TopLeft);
			Vector br = ToView(e, bbx.BottomRight);
			VectorRectangle view_bbx = new VectorRectangle(tl, br - tl);
			if ((view_bbx & new VectorRectangle(new Vector(0, 0), Manager.ClientSize)) != VectorRectangle.Empty)
				return true;
			return false;
		}

		public override Vector ToElement(IElement element, Vector point)
		{
			IElement current = element;
			IElement top_elem = null;
			// The origin is removed and the scale undone first, then each transforming ancestor is
			// undone going down from the root to the element.
			Vector newLoc = ScaleFromScreen(point - Origin);
			ArrayList transforms = new ArrayList();
			while (current != null)
			{
				ITransformElement te = current as ITransformElement;
				if (te != null)
					transforms.Insert(0, te);
				top_elem = current;
				current = current.Parent;
			}
			// The walk ends at the root, which has no Parent. It must be the viewed element, or
			// the point cannot be mapped.
			if (top_elem != Element)
				throw new ArgumentException("View not contain element");
			foreach (ITransformElement te in transforms)
				newLoc = te.TransformToElement(newLoc);
			return newLoc;
		}

		public override Vector ToView(IElement element, Vector point)
		{
			Vector newLoc = point;
			IElement current = element;
			IElement top_elem = null;
			while (current != null)
			{
				ITransformElement te = current as ITransformElement;
				if (te != null)
					newLoc = te.TransformFromElement(newLoc);
				top_elem = current;
				current = current.Parent;
			}
			if (top_elem != Element)
				throw new ArgumentException("View not contain element");
			// Transforms were applied from the element outward before scaling and adding Origin,
			// the reverse order of ToElement.
			return ScaleToScreen(newLoc) + Origin;
		}

		public override void EnsureVisible(IElement element)
		{
			// The box is scaled but not passed through the ancestors' transforms, and cr is the
			// client area placed at minus Origin. Origin moves by the overflow plus a margin of 2
			// × DocumentDPI / ScreenDPI, with bottom taking priority over top and right over left.
			VectorRectangle bbx = ScaleToScreen(element.GetBoundedBox());
			Vector o = Origin;
			VectorRectangle cr = new VectorRectangle(-Origin, Manager.ClientSize);
			if (bbx.Bottom > cr.Bottom)
				o.Y -= bbx.Bottom - cr.Bottom + 2 * DocumentDPI / ScreenDPI;
			else if (bbx.Top < cr.Top)
				o.Y -= bbx.Top - cr.Top - 2 * DocumentDPI / ScreenDPI;

			if (bbx.Right > cr.Right)
				o.X -= bbx.Right - cr.Right + 2 * DocumentDPI / ScreenDPI;
			else if (bbx.Left < cr.Left)
				o.X -= bbx.Left - cr.Left - 2 * DocumentDPI / ScreenDPI;
			Origin = o;
		}

		public override IElement GetElementAt(Vector point)
		{
			// Removes Origin and unscales the client point before asking the root element for the
			// hit.
			return Element.GetElementAt(ScaleFromScreen(point - Origin));
		}

		#endregion

		#region Отрисовка вида

		public override void Paint(PaintArguments args)
		{
			using (Matrix m = new Matrix())
			{
				args.Stream.BeginGroup();
				// Translate then scale: element units are zoomed first and then shifted by Origin.
				m.Translate((float)Origin.X, (float)Origin.Y);
				m.Scale((float)this.Zoom.Scale, (float)this.Zoom.Scale);
				args.Stream.Transform(m);
				IGridService gridService = (IGridService)Manager.GetService(typeof(IGridService));
				// The grid covers the element's bounding box and is drawn only when the manager
				// provides IGridService.
				if (gridService != null)
					gridService.Paint(args.Stream, Element.GetBoundedBox(), DocumentDPI / ScreenDPI, Zoom.Scale);
				PaintContent(args);
				args.Stream.EndGroup();
			}
		}

		/// <summary>
		/// Overridable hook for the element's own drawing, called inside the transformed group.
		/// </summary>
		public virtual void PaintContent(PaintArguments args)
		{
			element.Paint(args);
		}

		#endregion

	    public override IDocumentElement FindBookmark(string bookmark)
        {
        	// The root itself is checked first, then a composite root is searched by the recursive
        	// helper; the result is null when nothing matches.
        	IDocumentElement result = element as IDocumentElement;
            if (result != null && result.Bookmark == bookmark)
                return result;
            ICompositeElement ce = element as ICompositeElement;
	        if (ce!=null)
                return FindBookmark(bookmark, ce);
            return null;
        }

        public override ArrayList GetContents()
        {
            ArrayList result = new ArrayList();
            ICompositeElement ce = element as ICompositeElement;
            IDocumentElement de = element as IDocumentElement;
            // The root is listed only when its bookmark starts with "#" and is longer than one
            // character; descendants are added by FillContentsList.
            if (de != null && de.Bookmark.Length > 1 && de.Bookmark.StartsWith("#"))
                result.Add(de);
            if (ce != null)
                FillContentsList(ce, result);
            return result;
        }

        protected override Vector ReCalculateOrigin(Vector value)
        {
            Vector result = value;
            // Horizontally, a box narrower than the client, or one whose left edge would land
            // right of the client edge, is pinned with its left edge at 0. Otherwise, if its right
            // edge would leave space, it is aligned to the right. For example, Left 0, Width 500
            // and client 800 give X = 0.
            VectorRectangle rect = ScaleToScreen(Element.GetBoundedBox());
            //If image width more bounds
            if (rect.Width <= Manager.ClientSize.Width || result.X + rect.Left > 0)
                result.X = -rect.Left;
            else if (result.X + rect.Left + rect.Width < Manager.ClientSize.Width)
                result.X = Manager.ClientSize.Width - rect.Width - rect.Left;

            //If image height more bounds
            if (rect.Height <= Manager.ClientSize.Height || result.Y + rect.Top > 0)
                result.Y = -rect.Top;
            // After the same pinning vertically, a box at least as tall as the client that would
            // leave space below is aligned to the bottom.
            if (result.Y + rect.Top + rect.Height < Manager.ClientSize.Height)
                if (rect.Height >= Manager.ClientSize.Height)
                    result.Y = Manager.ClientSize.Height - rect.Height - rect.Top;

            return result;
        }

        private void ElementView_Invalidated(object sender, InvalidateEventArgs e)
        {
            // Reassigning Origin runs its setter again; the changed rectangle, scaled and shifted
            // by Origin, is then repainted.
            Origin = Origin;
            Manager.Invalidate(new VectorRectangle(ScaleToScreen(e.Rectangle.TopLeft) + Origin, ScaleToScreen(e.Rectangle.Size)));
        }
	}
}
