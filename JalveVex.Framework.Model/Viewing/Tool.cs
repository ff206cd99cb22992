/*
 * Defines the base tool that a frame hands input to, the argument types it receives, and cursors
 * tools may show. A frame calls Enable on a new tool and Disable on the one it replaces, then
 * passes mouse positions already in internal units of the view area. The base acts only on the
 * wheel and paging keys; the other overrides are empty.
 */
using System.Windows.Forms;
using JalveVex.Framework.Drawing;

namespace JalveVex.Framework.Model.Viewing
{
	/// <summary>
	/// What the mouse and keys do in a view. The wheel scrolls the view; Page Up and Page Down
	/// page it.
	/// </summary>
	public class Tool
	{
		private ViewManager manager;

		public Tool(ViewManager manager)
		{
			this.manager = manager;
		}

		public ViewManager Manager
		{
			get
			{
				return manager;
			}
		}

		public virtual void MouseDown(MouseArguments args)
		{
		}

		public virtual void MouseUp(MouseArguments args)
		{
		}

		public virtual void MouseMove(MouseArguments args)
		{
		}

		/// <summary>
		/// A notch (delta 120) scrolls 40 screen pixels.
		/// </summary>
		public virtual void MouseWheel(MouseArguments args)
		{
			View view = Manager.View;
			// Delta/3 gives screen pixels, and DocumentDPI over ScreenDPI turns them into document
			// units; at 300 document DPI and 96 screen DPI, a notch pans 40*300/96 = 125 units.
			view.PanView(new Vector(0, args.Delta / 3.0 * view.DocumentDPI / view.ScreenDPI));
		}

		public virtual void KeyDown(KeyboardArguments args)
		{
			// KeyData carries modifier flags, so Shift+PageDown matches neither case and is
			// ignored.
			switch (args.KeyData)
			{
				case Keys.PageUp:
					Manager.View.PageUp();
					break;
				case Keys.PageDown:
					Manager.View.PageDown();
					break;
			}
		}

		/// <summary>
		/// The frame reads this again after each mouse down, up and move, so a tool can change its
		/// cursor with its state.
		/// </summary>
		public virtual Cursor GetCursor()
		{
			return Cursors.Default;
		}

		public virtual void Paint(PaintArguments args)
		{
		}

		public virtual void Enable()
		{
		}

		public virtual void Disable()
		{
		}
	}

	/// <summary>
	/// A mouse event in internal units of the view area.
	/// </summary>
	public class MouseArguments
	{
		private double x;
		private double y;
		private MouseButtons button;
		private int delta;

		public MouseArguments(double x, double y, MouseButtons button, int delta)
		{
			this.x = x;
			this.y = y;
			this.button = button;
			this.delta = delta;
		}

		public double X
		{
			get
			{
				return x;
			}
		}

		public double Y
		{
			get
			{
				return y;
			}
		}

		public MouseButtons Button
		{
			get
			{
				return button;
			}
		}

		public int Delta
		{
			get
			{
				return delta;
			}
		}
	}

	public class KeyboardArguments
	{
		private Keys keyData;

		public KeyboardArguments(Keys keyData)
		{
			this.keyData = keyData;
		}

		public Keys KeyData
		{
			get
			{
				return keyData;
			}
		}
	}

	public class ViewCursors
	{
		public static Cursor Pan
		{
			get
			{
				return Cursors.Hand;
			}
		}

		public static Cursor PanPressed
		{
			get
			{
				return Cursors.SizeAll;
			}
		}

		public static Cursor DynamicZoom
		{
			get
			{
				return Cursors.SizeNS;
			}
		}
	}
}
