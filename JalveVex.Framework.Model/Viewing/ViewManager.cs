using System;
using System.Drawing;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Model.Windows.Forms;

namespace JalveVex.Framework.Model.Viewing
{
	/// <summary>
	/// Joins a view to the frame that shows it: the client size in internal units, repaints,
	/// updates and services. Between BeginUpdate and the outermost EndUpdate repaints and
	/// updates wait, and happen once at the end.
	/// </summary>
	public class ViewManager
	{
		/// <summary>
		/// The dots per inch of the screen.
		/// </summary>
		public static readonly double ScreenDPI = GetScreenDPI();

		private SimpleViewFrame frame;
		private View view;
		private int updateLevel = 0;
		private bool invalidated = false;
		private bool updated = false;

		public ViewManager(SimpleViewFrame frame)
		{
			this.frame = frame;
		}

		private static double GetScreenDPI()
		{
			using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
			{
				return g.DpiX;
			}
		}

		public View View
		{
			get
			{
				return view;
			}
			set
			{
				view = value;
				UpdateView();
				Invalidate();
			}
		}

		/// <summary>
		/// The size of the frame's view area in internal units.
		/// </summary>
		public Vector ClientSize
		{
			get
			{
				Rectangle r = frame.GetViewRectangle();
				return new Vector(r.Width, r.Height) * (Unit.Inch.K / ScreenDPI);
			}
		}

		public void BeginUpdate()
		{
			updateLevel++;
		}

		public void EndUpdate()
		{
			if (--updateLevel == 0)
			{
				if (updated)
					UpdateView();
				if (invalidated)
					Invalidate();
			}
		}

		public void UpdateView()
		{
			updated = updateLevel > 0;
			if (!updated)
				frame.UpdateViewFromManager();
		}

		public void Invalidate()
		{
			invalidated = updateLevel > 0;
			if (!invalidated)
				frame.Invalidate(frame.GetViewRectangle());
		}

		/// <summary>
		/// Repaints the rectangle of the view area (internal units).
		/// </summary>
		public void Invalidate(VectorRectangle rectangle)
		{
			if (updateLevel > 0)
			{
				invalidated = true;
				return;
			}
			Rectangle view = frame.GetViewRectangle();
			RectangleF r = (RectangleF)(rectangle * (ScreenDPI / Unit.Inch.K));
			r.Offset(view.Location);
			r.Inflate(1, 1);
			frame.Invalidate(Rectangle.Intersect(Rectangle.Round(r), view));
		}

		public object GetService(Type service)
		{
			return frame.GetServiceFromManager(service);
		}
	}
}
