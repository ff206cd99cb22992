/*
 * Base for views that map a document onto a client area managed by a ViewManager. It keeps the
 * zoom, the origin, the two DPIs and a margin, and turns scroll-bar positions into origin changes
 * and back. Every origin assignment passes through ReCalculateOrigin, and every zoom assignment
 * through ReCalculateZoom. When either value actually changes, the manager is told to update and
 * repaint. Subclasses supply the coordinate transforms, the visible area size, origin
 * normalization and painting. Extents larger than the Int32 range are scaled down by GetDevisor so
 * scroll metrics fit integer scroll bars.
 */
using System;
using System.Collections;
using JalveVex.Framework;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Model.ToolAreas;

namespace JalveVex.Framework.Model.Viewing
{
	[ExcludeDocumentation]
	public abstract class View
	{
		/// <summary>
		/// Set once in the constructor from Unit.Inch.K; screenDPI comes from
		/// ViewManager.ScreenDPI.
		/// </summary>
		private double documentDPI;
		private double screenDPI;

		private ViewManager manager;

		/// <summary>
		/// Starts at scale 1. minZoom and maxZoom bound it in ReCalculateZoom and cap it in
		/// ZoomRegion.
		/// </summary>
		protected Zoom zoom;
		protected double maxZoom;
		protected double minZoom;

		/// <summary>
		/// Raw stored value; the Origin getter normalizes it again on every read.
		/// </summary>
		protected Vector origin;

		/// <summary>
		/// Padding added on both sides of the content, which is why the scroll calculations use
		/// 2*minMargin.
		/// </summary>
		public double minMargin;

		protected View(ViewManager manager)
		{
			this.manager = manager;
			documentDPI = Unit.Inch.K;
			screenDPI = ViewManager.ScreenDPI;
			zoom = new Zoom(1);
			minZoom = 0.1;
			maxZoom = 100;
		}

		public virtual string Title 
		{
			get
			{
				return "Title";
			}
		}
		abstract protected Vector LocationToScreen
		{
			get;
		}
		abstract protected Vector VisibleAreaSizeToScreen
		{
			get;
		}

		/// <summary>
		/// The setter normalizes before comparing, so a value that normalizes to the current origin
		/// causes no UpdateView or Invalidate.
		/// </summary>
		public Vector Origin 
		{ 
			get
			{
				return ReCalculateOrigin(origin);
			}
			set
			{
				value = ReCalculateOrigin(value);
				if (origin != value)
				{
					origin = value;
					Manager.UpdateView();
					Manager.Invalidate();
				}
			}
		}
		public Zoom Zoom
		{
			get
			{
				return zoom;
			}
			set
			{
				// In Factor mode a scale change is applied; in other modes only a mode change gets
				// through. For example, going from Factor 2 to Factor 200 clamps to 100 and then
				// applies. If the clamped result equals the current zoom, nothing happens and no
				// event fires.
				if ((zoom.Scale != value.Scale && zoom.Mode==ZoomMode.Factor) || zoom.Mode != value.Mode)
				{
					Zoom newZoom = ReCalculateZoom(value);
					if (!(zoom.Equals(newZoom))) 
					{
						zoom = newZoom;
						Manager.UpdateView();
						Manager.Invalidate();
						OnZoomChanged(PropertyEventArgs.Empty);
					}
				}
			}
		}
		public double DocumentDPI
		{
			get
			{
				return documentDPI;
			}
		}
		public double ScreenDPI
		{
			get
			{
				return screenDPI;
			}
		}
		public ViewManager Manager
		{
			get
			{
				return manager;
			}
		}

		abstract public void Paint(PaintArguments args);

		/// <summary>
		/// Returns collection of all elements entirely included in a given rectangle
		/// </summary>
		/// <param name="bounds"></param>
		/// <returns></returns>
		abstract public IElementCollection GetIncludingElements(VectorRectangle bounds);
		abstract public IElement GetElementAt(Vector point);
		abstract public void EnsureVisible(IElement element);
		/// <summary>
		/// Returns visibility flag of an element. Default value is <b>false</b>. Override it in descendant classes.
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		public virtual bool IsVisible(IElement e)
		{
			return false;
		}
		/// <summary>
		/// Returns a point in element coordinates instead of view coordinates
		/// </summary>
		/// <param name="element"></param>
		/// <param name="point"></param>
		/// <returns></returns>
		abstract public Vector ToElement(JalveVex.Framework.IElement element, Vector point);
		/// <summary>
		/// Returns a point in view coordinates instead of element coordinates
		/// </summary>
		/// <param name="element"></param>
		/// <param name="point"></param>
		/// <returns></returns>
		abstract public Vector ToView(JalveVex.Framework.IElement element, Vector point);
		/// <summary>
		/// Returns bounded box of an element
		/// </summary>
		/// <param name="element"></param>
		/// <returns></returns>
		public virtual VectorRectangle GetElementBounds(IElement element)
		{
			VectorRectangle bounds = element.GetBoundedBox();

			// Both corners are mapped separately, so the size reflects the full element-to-view
			// transform rather than the raw box size.
			Vector tl = ToView(element, bounds.TopLeft);

			return new VectorRectangle(tl, ToView(element, bounds.BottomRight) - tl);
		}

		/// <summary>
		/// True only when all four components differ by less than accuracy (strict comparison).
		/// </summary>
		private bool Compare(VectorRectangle vr1, VectorRectangle vr2, double accuracy)
		{
			if (System.Math.Abs(vr1.Location.X - vr2.Location.X) < accuracy)
			{
				if (System.Math.Abs(vr1.Location.Y - vr2.Location.Y) < accuracy)
				{
					if (System.Math.Abs(vr1.Size.X - vr2.Size.X) < accuracy)
					{
						if (System.Math.Abs(vr1.Size.Y - vr2.Size.Y) < accuracy)
						{
							return true;
						}
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Adds each child whose box lies inside bounds, meaning its intersection with bounds
		/// equals the box to within 0.01. bounds is given in view coordinates and is converted into
		/// each composite's own coordinates. Children with an empty box are skipped. Nested
		/// composites are searched only when they themselves qualify.
		/// </summary>
		protected void FindIntersectingElements(IElementCollection elements, VectorRectangle bounds, IElement element)
		{
			ICompositeElement c = element as ICompositeElement;
			if (c!=null)
			{
				Vector p1 = ToElement(element, bounds.Location);
				Vector p2 = ToElement(element, bounds.BottomRight);
				VectorRectangle b = new VectorRectangle(p1, p2-p1);
				foreach (IElement child in c.Elements)
				{
					VectorRectangle bBounds = child.GetBoundedBox();
					if (bBounds != VectorRectangle.Empty)
					{
						VectorRectangle intersect = b & bBounds;
						if (Compare(bBounds, intersect, 0.01))
						{
							elements.Add(child);
							if (child is ICompositeElement)
							{
								FindIntersectingElements(elements, bounds, child);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Pans view by a given delta value
		/// </summary>
		/// <param name="dv"></param>
		public virtual void PanView(Vector dv)
		{
			// Goes through the Origin setter, so the result is normalized and the manager is
			// notified.
			Origin += dv;
		}

		/// <summary>
		/// Returns the divisor that keeps a value within the integer range.
		/// Is needed for large scroll bar metrics calculations
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>
		protected double GetDevisor(double val)
		{
			// Returns the ceiling of val/Int32.MaxValue. For example, e = 2.5 rounds to 2
			// (round-to-even), which is below 2.5, so the result is 3; e = 3.6 rounds to 4. Any
			// val up to Int32.MaxValue, including zero or negative values, gives 1.
			if (val > Int32.MaxValue)
			{
				double e = val/Int32.MaxValue;
				if (System.Math.Round(e) < e)
				{
					return System.Math.Round(e)+1.0;
				}
				else
				{
					return System.Math.Round(e);
				}
			}
			else
			{
				return 1.0;
			}
		}

		#region Scrollbar
		public virtual bool HScrollBarActive
		{
			get
			{
				// Active when the content plus both margins is wider than a non-empty client. For
				// example, a client of 800 with margin 4 against content 900 gives 792 < 900, so
				// the bar is active.
				return ((Manager.ClientSize.Width - 2*minMargin < VisibleAreaSizeToScreen.Width) && (Manager.ClientSize.Width > 0));
			}
		}
		public virtual double HScrollBarMaximum
		{
			get
			{
				if (HScrollBarActive)
				{
                    // Width that cannot be shown at once; in that example 900 + 8 - 800 = 108.
                    double max = VisibleAreaSizeToScreen.Width + 2 * minMargin - Manager.ClientSize.Width;
					return max/GetDevisor(max);
				}
				else
				{
					return 0.0;
				}
			}
		}
		public virtual double HScrollBarLarge
		{
			get
			{
				// Uses the same divisor as the maximum so the thumb stays proportional. It is
				// computed even when the bar is inactive, where the divisor is 1.
				return Manager.ClientSize.Width/GetDevisor(VisibleAreaSizeToScreen.Width + 2*minMargin - Manager.ClientSize.Width);
			}
		}
		public virtual double HScrollBarSmall
		{
			get
			{
				return 1.0;
			}
		}
		public virtual double HScrollBarPosition
		{
			get
			{
				if (HScrollBarActive) 
				{
                    double extWidth = VisibleAreaSizeToScreen.Width + 2 * minMargin - Manager.ClientSize.Width;
					Vector o = Origin;
					o += LocationToScreen;
					o.X -= minMargin;
					// Maximum/extWidth equals 1/divisor, so this is the distance of the content's
					// left edge past the margin. For example, origin plus location X = -50 gives
					// o.X = -54 and position 54.
					return (-o.X)*HScrollBarMaximum/extWidth;
				}
				else 
				{
					return 0;
				}
			}
			set
            {
				if (HScrollBarActive) 
				{
                    // Clamps to 0..Maximum and then inverts the getter. Value 54 with divisor 1
                    // and location 0 gives origin X = 4 - 54 = -50.
                    if (value < 0)
                    {
                        value = 0;
                    }
                    if (value > HScrollBarMaximum)
                    {
                        value = HScrollBarMaximum;
                    }
                    double extWidth = VisibleAreaSizeToScreen.Width + 2 * minMargin - Manager.ClientSize.Width;
                    Origin = new Vector(
                        minMargin - value*this.GetDevisor(extWidth) - this.LocationToScreen.X,
                        Origin.Y);
				}
			}
		}

		public virtual bool VScrollBarActive
		{
			get
			{
				// Same rule as horizontal, applied to the height.
				return ((Manager.ClientSize.Height - 2*minMargin < VisibleAreaSizeToScreen.Y) && (Manager.ClientSize.Height > 0));
			}
		}
		public virtual double VScrollBarMaximum
		{
			get
			{
				if (VScrollBarActive)
				{
                    // Height that cannot be shown at once, scaled into integer range.
                    double max = VisibleAreaSizeToScreen.Height + 2 * minMargin - Manager.ClientSize.Height;
                    return max / this.GetDevisor(max);
				}
				else
				{
					return 0.0;
				}
			}
		}
		public virtual double VScrollBarLarge
		{
			get
			{
				// Same divisor as VScrollBarMaximum, so page steps match the scaled range.
				return Manager.ClientSize.Height/GetDevisor(VisibleAreaSizeToScreen.Height + 2*minMargin - Manager.ClientSize.Height);
			}
		}
		public virtual double VScrollBarSmall
		{
			get
			{
				return 1.0;
			}
		}
		public virtual double VScrollBarPosition
		{
			get
			{
				if (VScrollBarActive) 
				{
                    double extHeight = VisibleAreaSizeToScreen.Height + 2 * minMargin - Manager.ClientSize.Height;
					Vector o = Origin;
					o += LocationToScreen;
					o.Y -= minMargin;
					// Distance of the content's top edge past the margin, divided by the divisor.
					return (-o.Y)*VScrollBarMaximum/extHeight;
				}
				else 
				{
					return 0.0;
				}
			}
			set
			{
				if (VScrollBarActive) 
				{
                    // Clamps to 0..Maximum and inverts the getter for the Y origin, leaving X
                    // untouched.
                    if (value < 0)
                    {
                        value = 0;
                    }
                    if (value > VScrollBarMaximum)
                    {
                        value = VScrollBarMaximum;
                    }
                    double extHeight = VisibleAreaSizeToScreen.Height + 2*minMargin - Manager.ClientSize.Height;
                    Origin = new Vector(Origin.X,
                        minMargin - value*this.GetDevisor(extHeight) - this.LocationToScreen.Y);
                }
			}
		}
		#endregion
		#region Rulers
		/// <summary>
		/// Ruler metrics are all 0 here; subclasses provide real values.
		/// </summary>
		public virtual double HRulerViewLocation
		{
			get
			{
				return 0;
			}
		}
		public virtual double HRulerViewSize
		{
			get
			{
				return 0;
			}
		}
		public virtual double HRulerNearMargin
		{
			get
			{
				return 0;
			}
		}
		public virtual double HRulerFarMargin
		{
			get
			{
				return 0;
			}
		}
		public virtual double VRulerViewLocation
		{
			get
			{
				return 0;
			}
		}
		public virtual double VRulerViewSize
		{
			get
			{
				return 0;
			}
		}
		public virtual double VRulerNearMargin
		{
			get
			{
				return 0;
			}
		}
		public virtual double VRulerFarMargin
		{
			get
			{
				return 0;
			}
		}
		#endregion

		protected double ScaleFromScreen(double value)
		{
			// For example, at scale 2 a 100-unit screen distance becomes 50.
			return value/this.Zoom.Scale;
		}
		protected Vector ScaleFromScreen(Vector value)
		{
			return new Vector(ScaleFromScreen(value.X), ScaleFromScreen(value.Y));
		}
		protected VectorRectangle ScaleFromScreen(VectorRectangle value)
		{
			return new VectorRectangle(ScaleFromScreen(value.Location), ScaleFromScreen(value.Size));
		}
		protected double ScaleToScreen(double value)
		{
			return value*this.Zoom.Scale;
		}
		protected Vector ScaleToScreen(Vector value)
		{
			return new Vector(ScaleToScreen(value.X), ScaleToScreen(value.Y));
		}
		protected VectorRectangle ScaleToScreen(VectorRectangle value)
		{
			return new VectorRectangle(ScaleToScreen(value.Location), ScaleToScreen(value.Size));
		}
		/// <summary>
		/// Only repaints. The scroll properties are recomputed from ClientSize on each read, so
		/// they need no reset.
		/// </summary>
		public void ChangeClientSize()
		{
			Manager.Invalidate();
		}
		/// <summary>
		/// Clamps into minZoom..maxZoom and keeps the requested mode; for example, 0.05 becomes
		/// 0.1.
		/// </summary>
		protected virtual Zoom ReCalculateZoom(Zoom value)
		{
			Zoom z = value;
			if (value.Scale > maxZoom)
			{
				z = new Zoom(value.Mode, maxZoom);
			}
			if (value.Scale < minZoom)
			{
				z = new Zoom(value.Mode, minZoom);
			}
			return z;
		}
		abstract protected Vector ReCalculateOrigin(Vector value);
		
		/// <summary>
		/// returns summary vertical gaps for a composite document
		/// or zero for an ordinary one
		/// </summary>
		/// <param name="center"></param>
		/// <returns></returns>
		protected virtual double GapsHeight(JalveVex.Framework.Drawing.Vector center)
		{
			return 0;
		}
		
		/// <summary>
		/// Changes zoom to a specified scale around a specified center point.
		/// </summary>
		/// <param name="center"></param>
		/// <param name="scale">is a relative value of magnition</param>
		public virtual void ChangeZoom(Vector center, double scale)
		{
			// Keeps the screen point under center fixed: new origin = center - (center - old) *
			// (new/old). For example, with scale 1→2, center (100,100) and origin (0,0), the
			// result is (-100,-100). The scale is read back after assignment so the ratio uses the
			// clamped or unchanged value. Gaps are added before scaling and removed after, so they
			// are not scaled.
			double oldZoom = this.Zoom.Scale;
			Vector ocp = Origin;

			double gaps = GapsHeight(center);

			//set value
			this.Zoom = new Zoom(scale);
			//check min/max
			scale = Zoom.Scale;

			ocp.Y += gaps;

			ocp = center-(center-ocp)*(scale/oldZoom);

			ocp.Y -= gaps;
			
			Origin = ocp;
		}

		public virtual void ZoomRegion(VectorRectangle rect)
		{
			// The factor is the larger of the two size ratios so the whole rectangle fits. If the
			// new scale would exceed maxZoom, the factor is reduced until scale/factor equals
			// maxZoom.
			double gaps = GapsHeight(rect.Center);
			Vector ocp = Origin;

			//assume uniform scale
			double factor = System.Math.Max(rect.Width/Manager.ClientSize.Width, rect.Height/Manager.ClientSize.Height);
			
			//check max
			if (Zoom.Scale/factor > maxZoom)
			{
				//recalculate factor
				factor = Zoom.Scale / maxZoom;
			}

			ocp.Y += gaps;
			// Moves the rectangle to the origin, rescales, and centres it in the client. For
			// example, client 800x600, rect at (100,100) of size 400x200, factor 0.5, origin (0,0)
			// give (-200,-100). The rect then spans screen x 0..800 and y 100..500.
			ocp = (ocp - rect.Location)/factor + Manager.ClientSize/2- rect.Size/2/factor;
			ocp.Y -= gaps;

			this.Zoom = new Zoom(this.Zoom.Scale / factor);
			this.Origin = ocp;
		}

		/// <summary>
		/// Collects, in depth-first order with each parent before its children, document elements
		/// whose bookmark starts with "#" and is longer than one character, so a lone "#" is
		/// excluded.
		/// </summary>
		protected void FillContentsList(ICompositeElement composite, ArrayList list)
		{
			foreach(IElement elm in composite.Elements)
			{
				IDocumentElement de = elm as IDocumentElement;
				ICompositeElement ce = elm as ICompositeElement;
				if (de != null && de.Bookmark.Length > 1 && de.Bookmark.StartsWith("#"))
				{
					list.Add(de);
				}
				if (ce != null)
				{
					FillContentsList(ce, list);
				}
			}
		}
		/// <summary>
		/// Returns the first match in depth-first order, testing each element before searching
		/// inside it; null if none.
		/// </summary>
		protected IDocumentElement FindBookmark(string bookmark, ICompositeElement composite)
		{
			IDocumentElement e = null;
			foreach(IElement elm in composite.Elements)
			{
				IDocumentElement de = elm as IDocumentElement;
				if (de != null && de.Bookmark==bookmark)
				{
					e = de;
					break;
				}
				ICompositeElement ce = elm as ICompositeElement;
				if (ce != null)
				{
					e = FindBookmark(bookmark, ce);
					if (e != null)
					{
						break;
					}
				}
			}
			return e;
		}
		/// <summary>
		/// Default: no bookmarks. DocumentView overrides this to search its pages.
		/// </summary>
		public virtual IDocumentElement FindBookmark(string bookmark)
		{
			return null;
		}
		public virtual ArrayList GetContents()
		{
			return new ArrayList();
		}

		/// <summary>
		/// Both page moves go through the VScrollBarPosition setter, so they are clamped and do
		/// nothing while the bar is inactive.
		/// </summary>
		public virtual void PageUp()
		{
            VScrollBarPosition -= VScrollBarLarge;
		}
		public virtual void PageDown()
		{
			VScrollBarPosition += VScrollBarLarge;
		}

		#region Events
		public event PropertyEventHandler ZoomChanged;
		/// <summary>
		/// Called from the Zoom setter only when the zoom actually changed.
		/// </summary>
		public void OnZoomChanged(PropertyEventArgs args)
		{
			if (ZoomChanged != null)
			{
				ZoomChanged(this, args);
			}
		}
		#endregion
	}
}
