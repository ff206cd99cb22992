/*
 * Draws a strip in the control color with a raised button at its right edge, ButtonWidth pixels
 * wide, and shows the horizontal-split cursor while the mouse is over that button.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using JalveVex.Framework.Drawing;

namespace JalveVex.Framework.Model.Windows.Forms {
	/// <exclude/>
	[ToolboxItem(false)]
	[ExcludeDocumentation]
	public class ViewFrameSplitter : System.Windows.Forms.Control {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ViewFrameSplitter() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing) {
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			// 
			// ViewFrameSplitter
			// 
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		private int buttonWidth = 16;

		public int ButtonWidth {
			get { 
				return buttonWidth;
			}
			set {
				buttonWidth = value;
			}
		}

		/// <summary>
		/// The bevel is two light lines on the top and left and two dark lines on the bottom and
		/// right, outer line first and inner line one pixel in, which gives a raised look.
		/// </summary>
		protected void Draw(PaintEventArgs e) {
			using(Brush brush = new SolidBrush(SystemColors.Control)) {
				e.Graphics.FillRectangle(brush, ClientRectangle);
			}

			// With ButtonWidth at 0 or below no button is drawn.
			if(ButtonWidth > 0) {
				using(Pen pen = new Pen(SystemColors.ControlLight)) {
					e.Graphics.DrawLine(pen, Size.Width - ButtonWidth, 0, Size.Width, 0);
					e.Graphics.DrawLine(pen, Size.Width - ButtonWidth, 0, Size.Width - ButtonWidth, Size.Height);
				}
				using(Pen pen = new Pen(SystemColors.ControlLightLight)) {
					e.Graphics.DrawLine(pen, Size.Width - ButtonWidth + 1, 1, Size.Width - 2, 1);
					e.Graphics.DrawLine(pen, Size.Width - ButtonWidth + 1, 1, Size.Width - ButtonWidth + 1, Size.Height - 2);
				}
				using(Pen pen = new Pen(SystemColors.ControlDarkDark)) {
					e.Graphics.DrawLine(pen, Size.Width - 1, 0, Size.Width - 1, Size.Height - 1);
					e.Graphics.DrawLine(pen, Size.Width - ButtonWidth, Size.Height - 1, Size.Width - 1, Size.Height - 1);
				}
				using(Pen pen = new Pen(SystemColors.ControlDark)) {
					e.Graphics.DrawLine(pen, Size.Width - 2, 1, Size.Width - 2, Size.Height - 2);
					e.Graphics.DrawLine(pen, Size.Width - ButtonWidth + 1, Size.Height - 2, Size.Width - 2, Size.Height - 2);
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e) {
			// Custom painting is skipped at design time, which leaves only the base painting.
			if(!DesignMode) {
				Draw(e);
			}
			base.OnPaint (e);
		}

		/// <summary>
		/// Spans the full height at the right edge; with the default 16 on a strip 100 pixels wide
		/// it covers x 84 to 99.
		/// </summary>
		private Rectangle ButtonRectangle {
			get { 
				return new Rectangle(Size.Width - ButtonWidth, 0, ButtonWidth, Size.Height);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			// Rectangle.Contains excludes the right and bottom edges, so a zero-width button never
			// matches and the cursor stays default.
			if(ButtonRectangle.Contains(e.X, e.Y)) {
				Cursor = Cursors.HSplit;
			}
			else {
				Cursor = Cursors.Default;
			}
			base.OnMouseMove(e);
		}
	}
}
