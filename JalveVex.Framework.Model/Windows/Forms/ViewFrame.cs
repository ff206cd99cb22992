/*
 * Hosts a view inside a frame of rulers, scroll bars and optional side panels, and answers
 * measure-unit, in-place edit and tooltip service requests itself. UpdateView refreshes the base
 * view, then copies scroll bar and ruler settings from it, while the scroll handlers push user
 * scrolling back into the view. ViewRectangle is the area left between the rulers and the bottom
 * and right scroll strips. Edit shows an editor control in a separate form over the element, and
 * that form's deactivation ends the edit through the editor kept in inplaceEditor.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using JalveVex.Framework.Drawing;
using JalveVex.Framework.Drawing.Design;
using JalveVex.Framework.Model.Viewing;
using JalveVex.Framework.Model.Design;

namespace JalveVex.Framework.Model.Windows.Forms {
	/// <exclude/>
	[ToolboxItem(false)]
	[ExcludeDocumentation]
	public class ViewFrame : SimpleViewFrame, IInplaceEditService, IMeasureUnitService, ITooltipService {
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.Splitter splitter2;
		private System.Windows.Forms.VScrollBar vScrollBar;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.HScrollBar hScrollBar;
		private bool rulersVisible;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;

		private HRuler hRuler1;
		private VRuler vRuler1;

		private InplaceEditor inplaceEditor;

		private System.ComponentModel.IContainer components = new System.ComponentModel.Container();

		public ViewFrame() {
			InitializeComponent();

			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);

			panel3.BackColor = SystemColors.Control;
			panel4.BackColor = SystemColors.Control;
			panel5.BackColor = SystemColors.Control;
			splitter1.BackColor = SystemColors.Control;
			splitter2.BackColor = SystemColors.Control;

			// The field starts false and InitializeComponent leaves both rulers hidden, so this
			// assignment passes the setter's change check and makes them visible.
			RulersVisible = true;
		}

		protected override void Dispose(bool disposing) {
			if(disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Routes the three service interfaces this class implements to itself; any other request
		/// goes to the base lookup.
		/// </summary>
		protected override object GetService(Type service) {
			if (service == typeof(IMeasureUnitService)) return this;
			if (service == typeof(IInplaceEditService)) return this;
			if (service == typeof(ITooltipService)) return this;
			return base.GetService (service);
		}

		public bool HorizontalPanelSplitter {
			get {
				return splitter1.Visible;
			}
			set {
				splitter1.Visible = value;
			}
		}

		public bool VerticalPanelSplitter {
			get {
				return splitter2.Visible;
			}
			set {
				splitter2.Visible = value;
			}
		}

		public Panel HorizontalPanel {
			get {
				return panel4;
			}
		}

		public Panel VerticalPanel {
			get {
				return panel5;
			}
		}

		/// <summary>
		/// Reads the unit from the horizontal ruler only; the setter keeps both rulers in step.
		/// </summary>
		public Unit MeasureUnit {
			get {
				return this.hRuler1.MeasureUnits;
			}
			set {
				this.hRuler1.MeasureUnits = value;
				this.vRuler1.MeasureUnits = value;
				Invalidate();
			}
		}

		public bool RulersVisible {
			get {
				return rulersVisible;
			}
			set {
				if(value != rulersVisible) {
					rulersVisible = value;
					this.vRuler1.Visible = value;
					this.hRuler1.Visible = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// With rulers shown, content starts right of the vertical ruler and below the horizontal
		/// one, and runs to the left edge of panel2 and the top of panel1. With the designer sizes
		/// (24-pixel rulers, 576x416 frame, 16-pixel strips) this is a rectangle at (24,24) of size
		/// 536x376.
		/// </summary>
		protected override Rectangle ViewRectangle {
			get { 
				Point pContentOffset = new Point(0,0);
				int dContentOffsetX = 0;
				int dContentOffsetY = 0;
				if(RulersVisible) {
					dContentOffsetX = vRuler1.Location.X + vRuler1.Size.Width;
					dContentOffsetY = hRuler1.Location.Y + hRuler1.Size.Height;
				}
				pContentOffset = new Point(dContentOffsetX, dContentOffsetY);
				return new Rectangle(
					pContentOffset,
					new Size(
						panel2.Location.X - pContentOffset.X,
						panel1.Location.Y - pContentOffset.Y
						)
					); 
			}
		}

		private void UpdateRulers() { 
			if(RulersVisible) { 
				// GetService resolves this interface to this frame, so the unit comes from the
				// MeasureUnit property.
				IMeasureUnitService measureUnitService = (IMeasureUnitService)GetService(typeof(IMeasureUnitService));
				// Each ruler's settings are set as one batch between BeginUpdate and EndUpdate.
				hRuler1.BeginUpdate();
				hRuler1.MeasureUnits = measureUnitService.MeasureUnit;
			    hRuler1.Zoom = Manager.View.Zoom;
				hRuler1.ViewLocation = Manager.View.HRulerViewLocation;
				hRuler1.ViewSize = Manager.View.HRulerViewSize;
				hRuler1.NearMargin = Manager.View.HRulerNearMargin;
				hRuler1.FarMargin = Manager.View.HRulerFarMargin;
				hRuler1.ScreenDPI = Manager.View.ScreenDPI;
				hRuler1.EndUpdate();
				vRuler1.BeginUpdate();
				vRuler1.MeasureUnits = measureUnitService.MeasureUnit;
			    vRuler1.Zoom = Manager.View.Zoom;
				vRuler1.ViewLocation = Manager.View.VRulerViewLocation;
				vRuler1.ViewSize = Manager.View.VRulerViewSize;
				vRuler1.NearMargin = Manager.View.VRulerNearMargin;
				vRuler1.FarMargin = Manager.View.VRulerFarMargin;
				vRuler1.ScreenDPI = Manager.View.ScreenDPI;
				vRuler1.EndUpdate();
			} 
		}

		/// <summary>
		/// Runs after the base update, so scroll bars and rulers are refreshed from the view state
		/// it leaves.
		/// </summary>
		protected override void UpdateView() {
			base.UpdateView ();
			UpdateScrollBars();
			UpdateRulers();
		}

		/// <summary>
		/// Docking follows the reverse order of Controls.Add: panel1 takes the full-width bottom
		/// strip, panel2 the right strip above it, then the horizontal ruler takes the top and the
		/// vertical ruler the left of what remains. Inside the strips, panel3 fills the
		/// bottom-right corner, and panel4, panel5 and both splitters start hidden.
		/// </summary>
		private void InitializeComponent() {
			this.panel1 = new System.Windows.Forms.Panel();
			this.hScrollBar = new System.Windows.Forms.HScrollBar();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panel4 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.vScrollBar = new System.Windows.Forms.VScrollBar();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.panel5 = new System.Windows.Forms.Panel();
			this.hRuler1 = new HRuler();
			this.vRuler1 = new VRuler();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.hScrollBar);
			this.panel1.Controls.Add(this.splitter1);
			this.panel1.Controls.Add(this.panel4);
			this.panel1.Controls.Add(this.panel3);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 400);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(576, 16);
			this.panel1.TabIndex = 0;
			// 
			// hScrollBar
			// 
			this.hScrollBar.Dock = System.Windows.Forms.DockStyle.Fill;
			this.hScrollBar.Location = new System.Drawing.Point(21, 0);
			this.hScrollBar.Name = "hScrollBar";
			this.hScrollBar.Size = new System.Drawing.Size(539, 16);
			this.hScrollBar.TabIndex = 9;
			this.hScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar_Scroll);
			// 
			// splitter1
			// 
			this.splitter1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.splitter1.Location = new System.Drawing.Point(16, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(5, 16);
			this.splitter1.TabIndex = 8;
			this.splitter1.TabStop = false;
			this.splitter1.Visible = false;
			// 
			// panel4
			// 
			this.panel4.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel4.Location = new System.Drawing.Point(0, 0);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(16, 16);
			this.panel4.TabIndex = 7;
			this.panel4.Visible = false;
			// 
			// panel3
			// 
			this.panel3.Dock = System.Windows.Forms.DockStyle.Right;
			this.panel3.Location = new System.Drawing.Point(560, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(16, 16);
			this.panel3.TabIndex = 0;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.vScrollBar);
			this.panel2.Controls.Add(this.splitter2);
			this.panel2.Controls.Add(this.panel5);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
			this.panel2.Location = new System.Drawing.Point(560, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(16, 400);
			this.panel2.TabIndex = 1;
			// 
			// vScrollBar
			// 
			this.vScrollBar.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vScrollBar.Location = new System.Drawing.Point(0, 0);
			this.vScrollBar.Name = "vScrollBar";
			this.vScrollBar.Size = new System.Drawing.Size(16, 379);
			this.vScrollBar.TabIndex = 3;
			this.vScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScrollBar_Scroll);
			// 
			// splitter2
			// 
			this.splitter2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.splitter2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitter2.Location = new System.Drawing.Point(0, 379);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(16, 5);
			this.splitter2.TabIndex = 2;
			this.splitter2.TabStop = false;
			this.splitter2.Visible = false;
			// 
			// panel5
			// 
			this.panel5.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel5.Location = new System.Drawing.Point(0, 384);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(16, 16);
			this.panel5.TabIndex = 1;
			this.panel5.Visible = false;
			// 
			// hRuler1
			// 
			this.hRuler1.Dock = System.Windows.Forms.DockStyle.Top;
			this.hRuler1.FarMargin = 0;
			this.hRuler1.Indent = 24;
			this.hRuler1.Location = new System.Drawing.Point(0, 0);
			this.hRuler1.Name = "hRuler1";
			this.hRuler1.NearMargin = 0;
			this.hRuler1.ScreenDPI = 96;
			this.hRuler1.Size = new System.Drawing.Size(560, 24);
			this.hRuler1.TabIndex = 2;
			this.hRuler1.TabStop = false;
			this.hRuler1.Text = "hRuler1";
			this.hRuler1.ViewLocation = 0;
			this.hRuler1.ViewSize = 0;
			this.hRuler1.Visible = false;
			// 
			// vRuler1
			// 
			this.vRuler1.Dock = System.Windows.Forms.DockStyle.Left;
			this.vRuler1.FarMargin = 0;
			this.vRuler1.Location = new System.Drawing.Point(0, 24);
			this.vRuler1.Name = "vRuler1";
			this.vRuler1.NearMargin = 0;
			this.vRuler1.ScreenDPI = 96;
			this.vRuler1.Size = new System.Drawing.Size(24, 376);
			this.vRuler1.TabIndex = 3;
			this.vRuler1.TabStop = false;
			this.vRuler1.Text = "vRuler1";
			this.vRuler1.ViewLocation = 0;
			this.vRuler1.ViewSize = 0;
			this.vRuler1.Visible = false;
			// 
			// ViewFrame
			// 
			this.Controls.Add(this.vRuler1);
			this.Controls.Add(this.hRuler1);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.Name = "ViewFrame";
			this.Size = new System.Drawing.Size(576, 416);
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void UpdateScrollBars() {
			if(View != null) {
				hScrollBar.Enabled = View.HScrollBarActive;
				if(hScrollBar.Enabled) {
					// A WinForms scroll bar only reaches Maximum - LargeChange + 1, so adding
					// LargeChange - 1 makes the view's maximum the highest reachable value:
					// maximum 100 and large 20 give Maximum 119 and a top Value of 100.
					hScrollBar.Maximum = (int)Math.Round(View.HScrollBarMaximum + View.HScrollBarLarge - 1);
					hScrollBar.LargeChange = (int)Math.Round(View.HScrollBarLarge);
					// SmallChange is kept at least 1 so arrow clicks always move the bar.
					hScrollBar.SmallChange = (int)Math.Round(Math.Max(View.HScrollBarSmall, 1));
					hScrollBar.Value = (int)Math.Round(View.HScrollBarPosition);
				}

				hScrollBar.Invalidate();

				vScrollBar.Enabled = View.VScrollBarActive;
				if(vScrollBar.Enabled) {
					vScrollBar.Maximum = (int)Math.Round(View.VScrollBarMaximum + View.VScrollBarLarge - 1);
					vScrollBar.LargeChange = (int)Math.Round(View.VScrollBarLarge);
					vScrollBar.SmallChange = (int)Math.Round(Math.Max(View.VScrollBarSmall, 1));
					vScrollBar.Value = (int)Math.Round(View.VScrollBarPosition);
				}

				vScrollBar.Invalidate();
			}
		}

		/// <summary>
		/// Writes the dragged position back to the view, the reverse direction of UpdateScrollBars.
		/// </summary>
		private void hScrollBar_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e) {
			View.HScrollBarPosition = e.NewValue;
		}

		private void vScrollBar_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e) {
			View.VScrollBarPosition = e.NewValue;
		}

		/// <summary>
		/// Looks up the InplaceEditor registered for the element through TypeDescriptor; if none is
		/// registered, nothing happens.
		/// </summary>
		public void Edit(IElement element) {
			Design.InplaceEditor editor = (Design.InplaceEditor)TypeDescriptor.GetEditor(element, typeof(Design.InplaceEditor));
			if(editor != null) {
				Edit(element, editor);
			}
		}

		public void Edit(IElement element, Design.InplaceEditor editor) {
			// Kept in a field because form_Deactivate later ends the edit through it; only the
			// most recent editor is held.
			inplaceEditor = editor;

			InplaceEditorForm form = new InplaceEditorForm();
			Form ownerForm = FindForm();
			Control control = editor.CreateControl(element, this);
			// The element travels with the control in Tag, which form_Deactivate reads back.
			control.Tag = element;

			form.Deactivate += new EventHandler(form_Deactivate);

			Size size = control.Size;
			// The control's frame location is turned into screen coordinates and shifted by the
			// view's origin past the rulers.
			Point location = new Point(PointToScreen(control.Location).X + ViewRectangle.Location.X, PointToScreen(control.Location).Y + ViewRectangle.Location.Y);
			// The form is clipped to the primary screen's working area: X = -30 with width 100
			// becomes X = 0 with width 70, and the right and bottom edges are cut back the same
			// way.
			if(location.X < 0) {
				size = new Size(size.Width + location.X, size.Height);
				location = new Point(0, location.Y);
			}
			if(location.Y < 0) {
				size = new Size(size.Width, size.Height + location.Y);
				location = new Point(location.X, 0);
			}
			if(location.X + size.Width > Screen.PrimaryScreen.WorkingArea.Width) {
				size = new Size(Screen.PrimaryScreen.WorkingArea.Width - location.X, size.Height);
			}
			if(location.Y + size.Height > Screen.PrimaryScreen.WorkingArea.Height) {
				size = new Size(size.Width, Screen.PrimaryScreen.WorkingArea.Height - location.Y);
			}
			form.Location = location;
			form.Size = size;
			form.SuspendLayout();
			form.Controls.Add(control);
			form.ResumeLayout(false);
			form.Control = control;
			form.Owner = ownerForm;
			form.Visible = true;
			form.Focus();
		}
		/// <summary>
		/// Ends the edit for the element stored in the control's Tag, then hides the form.
		/// </summary>
		private void form_Deactivate(object sender, EventArgs e) {
			Control control = (sender as InplaceEditorForm).Control;
			inplaceEditor.EndEdit((control.Tag as IElement), control);
			(sender as InplaceEditorForm).HideForm();
		}

		/// <summary>
		/// Created on first use and added to components so it is disposed with the frame.
		/// </summary>
		ToolTip toolTip = null;
		void ITooltipService.ShowTooltip(string text) {
			if(toolTip == null) {
				toolTip = new ToolTip();
				components.Add(toolTip);
			}
			// Sets the text only when it differs, so repeated calls with the same text leave the
			// tooltip untouched.
			if(toolTip.GetToolTip(this) != text) {
				toolTip.SetToolTip(this, text);
			}
		}
	}
}
