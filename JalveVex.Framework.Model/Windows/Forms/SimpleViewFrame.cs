/*
 * Hosts a View in a Windows Forms control. The frame owns a ViewManager that calls back into it
 * for the view rectangle, repaints, cursor updates and services, while the frame paints the view
 * and passes input to the current Tool. Pixels relative to ViewRectangle become internal units by
 * the factor Unit.Inch.K over the screen DPI, both when painting and in mouse arguments. Until a
 * view is set, painting draws nothing and no tool input is passed on.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using JalveVex.Framework.Drawing;
using JalveVex.Framework.Model.Viewing;

namespace JalveVex.Framework.Model.Windows.Forms {
	/// <summary>
	/// Shows a View in ViewRectangle through the GDI+ GraphicStream and hands mouse, wheel and
	/// keys to the Tool in internal units of the view area.
	/// </summary>
	[ToolboxItem(false)]
	[ExcludeDocumentation]
	public class SimpleViewFrame : Control {
		private ViewManager manager;
		private Tool tool;

		public SimpleViewFrame() {
			// The manager is made once and kept for the frame's life; it reaches back into the
			// frame through the internal methods below.
			manager = new ViewManager(this);
			SetStyle(ControlStyles.Selectable | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
		}

		[Browsable(false)]
		public ViewManager Manager {
			get {
				return manager;
			}
		}

		[Browsable(false)]
		public JalveVex.Framework.Model.Viewing.View View {
			get {
				return manager.View;
			}
			set {
				manager.View = value;
			}
		}

		[Browsable(false)]
		public Tool Tool {
			get {
				return tool;
			}
			set {
				// The old tool is disabled before the new one is enabled, and null leaves no tool;
				// UpdateView then applies the new tool's cursor.
				if(tool != null) {
					tool.Disable();
				}
				tool = value;
				if(tool != null) {
					tool.Enable();
				}
				UpdateView();
			}
		}

		/// <summary>
		/// Painting, hit testing and mouse conversion all use this rectangle, so a subclass that
		/// narrows it moves all three together.
		/// </summary>
		protected virtual Rectangle ViewRectangle {
			get {
				return ClientRectangle;
			}
		}

		/// <summary>
		/// Brings the frame up to the view: the tool's cursor here.
		/// </summary>
		protected virtual void UpdateView() {
			if(tool != null) {
				Cursor = tool.GetCursor();
			}
		}

		/// <summary>
		/// These internal members give ViewManager access to protected parts of the frame.
		/// </summary>
		internal Rectangle GetViewRectangle() {
			return ViewRectangle;
		}

		internal void UpdateViewFromManager() {
			UpdateView();
		}

		internal object GetServiceFromManager(Type service) {
			return GetService(service);
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			if(View == null) {
				return;
			}
			Rectangle view = ViewRectangle;
			Rectangle clip = Rectangle.Intersect(e.ClipRectangle, view);
			if(clip.IsEmpty) {
				return;
			}
			// The view is painted into a bitmap of the clip: libgdiplus moves a Graphics clip with
			// every later transform, so the bitmap's edges bound the painting instead.
			using(Bitmap bitmap = new Bitmap(clip.Width, clip.Height)) {
				bitmap.SetResolution((float)ViewManager.ScreenDPI, (float)ViewManager.ScreenDPI);
				using(Graphics graphics = Graphics.FromImage(bitmap)) {
					graphics.Clear(BackColor);
					// k is internal units per screen pixel.
					double k = Unit.Inch.K / ViewManager.ScreenDPI;
					GraphicStream stream = new GDIPlusStream(graphics);
					// Shifts the origin so the clip's top-left lands at the bitmap's corner; with
					// the view at x 10 and the clip at x 50 it moves by -40 pixels times k.
					graphics.TranslateTransform((float)((view.X - clip.X) * k), (float)((view.Y - clip.Y) * k));
					stream.SetSmoothMode(true);
					// The paint bounds are the clip rectangle in internal units of the view area.
					PaintArguments args = new PaintArguments(stream, new VectorRectangle((clip.X - view.X) * k, (clip.Y - view.Y) * k, clip.Width * k, clip.Height * k));
					View.Paint(args);
					if(tool != null) {
						tool.Paint(args);
					}
				}
				// Only the clip is copied to the screen, so pixels outside it stay as they were.
				e.Graphics.DrawImageUnscaled(bitmap, clip.Location);
			}
		}

		protected override void OnSizeChanged(EventArgs e) {
			base.OnSizeChanged(e);
			if(View != null) {
				// The view takes the new client size before the manager brings the frame up to
				// date.
				View.ChangeClientSize();
				manager.UpdateView();
			}
		}

		private MouseArguments ToArguments(MouseEventArgs e) {
			Rectangle view = ViewRectangle;
			double k = Unit.Inch.K / ViewManager.ScreenDPI;
			// A pointer at pixel (110, 20) with ViewRectangle at (10, 0) becomes (100*k, 20*k).
			return new MouseArguments((e.X - view.X) * k, (e.Y - view.Y) * k, e.Button, e.Delta);
		}

		private bool HasTool {
			get {
				return tool != null && View != null;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);
			Focus();
			// Mouse down is passed on only inside ViewRectangle, but up and move are passed
			// wherever they occur, so a drag started in the view keeps its events outside it.
			if(HasTool && ViewRectangle.Contains(e.X, e.Y)) {
				tool.MouseDown(ToArguments(e));
				Cursor = tool.GetCursor();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			if(HasTool) {
				tool.MouseUp(ToArguments(e));
				Cursor = tool.GetCursor();
			}
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			if(HasTool) {
				tool.MouseMove(ToArguments(e));
				Cursor = tool.GetCursor();
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e) {
			base.OnMouseWheel(e);
			if(HasTool) {
				tool.MouseWheel(ToArguments(e));
			}
		}

		protected override void OnKeyDown(KeyEventArgs e) {
			base.OnKeyDown(e);
			if(HasTool) {
				tool.KeyDown(new KeyboardArguments(e.KeyData));
			}
		}
	}
}
