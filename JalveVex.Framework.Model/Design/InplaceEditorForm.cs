/*
 * Borderless, taskbar-hidden form for hosting an in-place editor. On activation it sends its owner
 * a WM_NCACTIVATE through the owner's default window procedure, so the owner's title bar keeps
 * looking active. HideForm closes the form later, on the next timer tick.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JalveVex.Framework.Model.Design
{	
	[ToolboxItem(false)]
	[ExcludeDocumentation]
	public class InplaceEditorForm : Form
	{
		private const int WM_NCACTIVATE = 0x86;

		private System.Windows.Forms.Timer disposeTimer;
		private System.ComponentModel.IContainer components;
		private Control control = null;

		public InplaceEditorForm()
		{
			InitializeComponent();
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.disposeTimer = new System.Windows.Forms.Timer(this.components);
			this.disposeTimer.Tick += new System.EventHandler(this.disposeTimer_Tick);
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.FormBorderStyle = FormBorderStyle.None;
			this.MinimumSize = new System.Drawing.Size(1, 1);
			this.Name = "InplaceEditorForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "InplaceDesignerForm";
			this.Activated += new System.EventHandler(this.InplaceEditorForm_Activated);
		}
		#endregion

		private void InplaceEditorForm_Activated(object sender, System.EventArgs e)
		{
			// Calls the non-public DefWndProc by reflection. This assumes Owner is set, or the
			// invoke fails.
			System.Reflection.MethodInfo defWndProc = typeof(Control).GetMethod("DefWndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			// A wParam of 1 tells the owner to draw its caption as active.
			defWndProc.Invoke(Owner, new object[]{Message.Create(Owner.Handle, WM_NCACTIVATE, new System.IntPtr(1), System.IntPtr.Zero)});
		}

		private void disposeTimer_Tick(object sender, System.EventArgs e)
		{
			// Stops the timer first so a later tick cannot call Close again.
			disposeTimer.Enabled = false;
			Close();
		}

		public void HideForm() 
		{
			// Closing is deferred to the timer tick.
			disposeTimer.Enabled = true;
		}

		public Control Control
		{
			get
			{
				return control;
			}
			set
			{
				control = value;
			}
		}
	}
}
