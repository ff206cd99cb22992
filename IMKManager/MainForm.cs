/*
 * Manages a folder tree of .imk instrument files on disk and previews the selected one. The
 * templates root comes from the current user's registry settings, or from a folder the user picks,
 * and is loaded recursively into treeView1. Each node's Tag marks a file (true) or a folder
 * (false). Toolbar buttons and keys add, delete and rename entries on disk and then reload the
 * affected level. Selecting a file deserializes it into widget1, and each slider in its element
 * tree is bound both ways to a pooled IndicatorWidget. Run Designer edits a clone of the current
 * instrument and, on OK, writes it back to the selected file.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using JalveVex.Instrumentation.Model;
using JalveVex.Instrumentation.Windows.Forms;
using JalveVex.Framework.Serialization;
using JalveVex.Framework.Drawing;

namespace IMKManager
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Button designerButton;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ToolBarButton addFolderToolBarButton;
		private System.Windows.Forms.ToolBarButton addInstrumentToolBarButton;
		private System.Windows.Forms.TreeView treeView1;
		private System.Windows.Forms.ImageList imageList1;
		private JalveVex.Instrumentation.Windows.Forms.Widget widget1;
		private System.Windows.Forms.Panel widgetsPanel;
		/// <summary>
		/// Root folder of the tree. It starts empty, so assigning an empty string through Path
		/// changes nothing and loads no tree.
		/// </summary>
		private string path = string.Empty;
		/// <summary>
		/// File shown in widget1, or empty when a folder is selected or loading failed. When it is
		/// empty, designerButton_Click does not write.
		/// </summary>
		private string currFilePath = string.Empty;
		/// <summary>
		/// Pool of preview IndicatorWidgets. Entries are added but never removed, so the list only
		/// grows to the largest slider count seen.
		/// </summary>
		private ArrayList widgets = new ArrayList();
		/// <summary>
		/// Shared instance shown for folders and unreadable files, and serialized as the content of
		/// each new instrument file.
		/// </summary>
		private JalveVex.Instrumentation.Model.Instrument emptyInstrument = JalveVex.Instrumentation.Model.Instrument.EmptyInstrument;
		/// <summary>
		/// Set while a widget pushes its value into the model slider, so slider_ValueChanged does
		/// not echo that value back to the widget.
		/// </summary>
		private bool changed_flag = false;
		private System.Windows.Forms.ToolBarButton deleteToolBarButton;
		private System.Windows.Forms.ToolBarButton renameToolBarButton;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		/// <summary>
		/// Signature of the commands stored in toolbar button Tags and invoked by
		/// toolBar1_ButtonClick with the selected node.
		/// </summary>
		private delegate void ButtonAction(TreeNode node);
		private System.Windows.Forms.Panel panel4;
        private System.ComponentModel.IContainer components;

        public MainForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Opens the given file directly. A read or cast failure is only reported, and the form
		/// still opens with the default widget1 content.
		/// </summary>
		public MainForm(string fileName)
		{
			InitializeComponent();
			try
			{
				widget1.Instrument = (JalveVex.Instrumentation.Model.Instrument)XSerializationManager.Read(fileName);
				AttachSliders();
				UpdateForm();
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, ex.GetType().ToString());
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.designerButton = new System.Windows.Forms.Button();
            this.panel3 = new System.Windows.Forms.Panel();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.toolBar1 = new System.Windows.Forms.ToolBar();
            this.addInstrumentToolBarButton = new System.Windows.Forms.ToolBarButton();
            this.addFolderToolBarButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
            this.deleteToolBarButton = new System.Windows.Forms.ToolBarButton();
            this.renameToolBarButton = new System.Windows.Forms.ToolBarButton();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.widget1 = new JalveVex.Instrumentation.Windows.Forms.Widget();
            this.widgetsPanel = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();

            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1028, 80);
            this.panel1.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(1065, 72);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.designerButton);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 708);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(1028, 38);
            this.panel2.TabIndex = 1;
            // 
            // designerButton
            // 
            this.designerButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.designerButton.Location = new System.Drawing.Point(8, 8);
            this.designerButton.Name = "designerButton";
            this.designerButton.Size = new System.Drawing.Size(168, 23);
            this.designerButton.TabIndex = 0;
            this.designerButton.Text = "Run Designer";
            this.designerButton.Click += new System.EventHandler(this.designerButton_Click);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.treeView1);
            this.panel3.Controls.Add(this.toolBar1);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel3.Location = new System.Drawing.Point(0, 80);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(200, 628);
            this.panel3.TabIndex = 2;
            // 
            // treeView1
            // 
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.HideSelection = false;
            this.treeView1.ImageList = this.imageList1;
            this.treeView1.Location = new System.Drawing.Point(0, 28);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(200, 600);
            this.treeView1.Sorted = true;
            this.treeView1.TabIndex = 3;
            this.treeView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeView1_KeyDown);
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            this.treeView1.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeView1_AfterLabelEdit);
            // 
            // imageList1
            // 
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
            // 
            // toolBar1
            // 
            this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
                                                                                        this.addInstrumentToolBarButton,
                                                                                        this.addFolderToolBarButton,
                                                                                        this.toolBarButton1,
                                                                                        this.deleteToolBarButton,
                                                                                        this.renameToolBarButton});
            this.toolBar1.DropDownArrows = true;
            this.toolBar1.ImageList = this.imageList1;
            this.toolBar1.Location = new System.Drawing.Point(0, 0);
            this.toolBar1.Name = "toolBar1";
            this.toolBar1.ShowToolTips = true;
            this.toolBar1.Size = new System.Drawing.Size(200, 28);
            this.toolBar1.TabIndex = 2;
            this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
            // 
            // addInstrumentToolBarButton
            // 
            this.addInstrumentToolBarButton.ImageIndex = 5;
            this.addInstrumentToolBarButton.ToolTipText = "Add instrument";
            // 
            // addFolderToolBarButton
            // 
            this.addFolderToolBarButton.ImageIndex = 4;
            this.addFolderToolBarButton.ToolTipText = "Add folder";
            // 
            // toolBarButton1
            // 
            this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // deleteToolBarButton
            // 
            this.deleteToolBarButton.ImageIndex = 2;
            this.deleteToolBarButton.ToolTipText = "Delete";
            // 
            // renameToolBarButton
            // 
            this.renameToolBarButton.ImageIndex = 3;
            this.renameToolBarButton.ToolTipText = "Rename";
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(200, 80);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 628);
            this.splitter1.TabIndex = 3;
            this.splitter1.TabStop = false;
            // 
            // widget1
            // 
            this.widget1.Cursor = System.Windows.Forms.Cursors.Default;
            this.widget1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.widget1.InstrumentationStream = "";
            this.widget1.Location = new System.Drawing.Point(0, 0);
            this.widget1.Name = "widget1";
            this.widget1.Size = new System.Drawing.Size(525, 628);
            this.widget1.StringRegKey = "{YOUR-REGISTRATION-KEY}";
            this.widget1.TabIndex = 0;
            // 
            // widgetsPanel
            // 
            this.widgetsPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.widgetsPanel.Location = new System.Drawing.Point(728, 80);
            this.widgetsPanel.Name = "widgetsPanel";
            this.widgetsPanel.Size = new System.Drawing.Size(300, 628);
            this.widgetsPanel.TabIndex = 5;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.widget1);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(203, 80);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(525, 628);
            this.panel4.TabIndex = 6;
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(1028, 746);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.widgetsPanel);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "IMK Manager";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			// The first command-line argument, when present and non-null, is treated as a file to
			// open. Otherwise the form starts empty.
			System.Windows.Forms.Application.EnableVisualStyles();
			System.Windows.Forms.Application.DoEvents();
			if ((args!=null)&&(args.Length>0) && (args[0]!=null))
				System.Windows.Forms.Application.Run(new MainForm(args[0]));
			else
				System.Windows.Forms.Application.Run(new MainForm());
		}

		public string Path
		{
			get
			{
				return path;
			}
			set
			{
				// The tree is rebuilt only on a real change, so assigning the same path again
				// keeps the current nodes and selection.
				if (path!=value)
				{
					path=value;
					treeView1.Nodes.Clear();
					LoadTree(path, treeView1.Nodes);
				}
			}
		}

		#region Private

		private JalveVex.Instrumentation.Styles.Style GetStyle(string name, Fill fill, Stroke stroke)
		{
			// Null fill or stroke is passed through unchanged, as for LabelsStyle.
			JalveVex.Instrumentation.Styles.Style result= new JalveVex.Instrumentation.Styles.Style();
			result.Name = name;
			result.Fill = fill;
			result.Stroke = stroke;
			return result;
		}

		/// <summary>
		/// Scales by Unit.Pixel.K (300/96): 4 becomes 12.5, -24 becomes -75.
		/// </summary>
		private double ConvertToInternal(double value)
		{
			return value*Unit.Pixel.K;
		}

		private JalveVex.Instrumentation.Windows.Forms.IndicatorWidget CreateIndicatorWidget()
		{
			// Builds a horizontal slider gauge as a model tree: instrument holds frame, guide and
			// label; guide holds scale; scale holds labels, ticks and slider; slider holds the
			// four needles.
			JalveVex.Instrumentation.Windows.Forms.IndicatorWidget result = new JalveVex.Instrumentation.Windows.Forms.IndicatorWidget();
			JalveVex.Instrumentation.Model.Instrument instrument = new JalveVex.Instrumentation.Model.Instrument();

			Frame frame = new JalveVex.Instrumentation.Model.Frame();
			Guide guide = new JalveVex.Instrumentation.Model.Guide();
			JalveVex.Instrumentation.Model.Scale scale = new JalveVex.Instrumentation.Model.Scale();
			NumericLabels labels = new NumericLabels();
			Ticks ticks = new Ticks();
			JalveVex.Instrumentation.Model.Slider slider = new JalveVex.Instrumentation.Model.Slider();
			Needle inactiveZone = new Needle();
			Needle activeZone = new Needle();
			Needle externalPointer = new Needle();
			Needle internalPointer = new Needle();
			JalveVex.Instrumentation.Model.Label label = new JalveVex.Instrumentation.Model.Label();

			// Nesting order matters: AttachSlider later finds "Label" and the widget's slider
			// "Slider" by name within this tree.
			slider.Elements.AddRange(new JalveVex.Instrumentation.Model.Element[] {inactiveZone, activeZone, externalPointer, internalPointer});
			scale.Elements.AddRange(new JalveVex.Instrumentation.Model.Element[] {labels, ticks, slider});
			guide.Elements.Add(scale);
			instrument.Elements.AddRange(new JalveVex.Instrumentation.Model.Element[] {frame, guide, label});

			// The instrument is attached before its properties and styles are filled in, so the
			// widget holds the same object that the following lines modify.
			result.Instrument = instrument;

			instrument.Name = "Instrument";
			// Every Style string set on elements below must match a name added here, e.g.
			// "InactiveStyle" for the inactive zone.
			instrument.Styles.Add(GetStyle("Default", new SolidFill(Color.White), new SimpleStroke(LineStyle.Solid, Color.Black, 1)));
			instrument.Styles.Add(GetStyle("NeedleStyle", new SolidFill(Color.Black), null));
			instrument.Styles.Add(GetStyle("SliderStyle", new LinearGradientFill(Color.DarkGray, Color.Gainsboro, 30), null));
			instrument.Styles.Add(GetStyle("SliderStyle1", new LinearGradientFill(Color.DarkGray, Color.Gainsboro, 210), null));
			instrument.Styles.Add(GetStyle("LabelsStyle", null, null));
			instrument.Styles.Add(GetStyle("ActiveStyle", new LinearGradientFill(Color.Red, Color.Maroon, 90), null));
			instrument.Styles.Add(GetStyle("InactiveStyle", new LinearGradientFill(Color.Gainsboro, Color.DarkGray, 270), null));
			instrument.Styles.Add(GetStyle("LevelStyle", new SolidFill(Color.DeepSkyBlue), null));
			instrument.Styles.Add(GetStyle("CurrentValueStyle", new SolidFill(Color.RoyalBlue), null));
			instrument.Styles.Add(GetStyle("SliderStyle1Hot", new LinearGradientFill(Color.DarkGray, Color.Gainsboro, 210), new SimpleStroke(LineStyle.Solid, Color.CornflowerBlue, 1)));
			instrument.Styles.Add(GetStyle("NeedleStylePressed", new SolidFill(Color.Red), null));
			instrument.Styles.Add(GetStyle("Led", new SolidFill(Color.DarkGreen), null));
			instrument.Styles.Add(GetStyle("LedPressed", new SolidFill(Color.Lime), null));

			frame.Name = "Frame";
			frame.BevelStyle = JalveVex.Instrumentation.Model.BevelStyle.Dent;
			frame.Expressions.Add(new ExpressionBinding("Center", "Instrument.Size / 2"));
			frame.Expressions.Add(new ExpressionBinding("Size", "Instrument.Size"));

			guide.Name = "Guide";
			// The guide runs from 16 to 240 pixels at a height of 32, inside the 256-pixel-wide
			// widget set below.
			guide.StartPoint = new Vector(16, 32).ConvertUnits(
				Unit.Pixel,
				Unit.InternalUnit);
			guide.EndPoint = new Vector(240, 32).ConvertUnits(
				Unit.Pixel,
				Unit.InternalUnit);
			guide.Style = "Default";

			slider.Name = "Slider";
			slider.Style = "Default";

			scale.Name = "Scale";
			scale.Style = "Default";

			labels.Name = "NumericLabels";
			labels.Distance = ConvertToInternal(-24);
			labels.Font = new FontDescriptor("Microsoft Sans Serif", 7f);
			labels.Style = "LabelsStyle";
			labels.TextRotationMode = TextRotationMode.Align;

			ticks.Name = "Ticks";
			ticks.Distance = ConvertToInternal(-19);
			ticks.Length =  ConvertToInternal(5);
			ticks.Style = "Default";
			ticks.SubLength = ConvertToInternal(3);
			ticks.SubTicksPosition = JalveVex.Instrumentation.Model.SubTicksPosition.Internal;

			inactiveZone.Name = "InactiveZone";
			inactiveZone.StartWidth = ConvertToInternal(4);
			inactiveZone.EndWidth = ConvertToInternal(4);
			inactiveZone.Style = "InactiveStyle";
			inactiveZone.Active = false;
			inactiveZone.Expressions.Add(new ExpressionBinding("EndPoint", "r(Maximum, 0)"));
			inactiveZone.Expressions.Add(new ExpressionBinding("StartPoint", "Center"));

			activeZone.Name = "ActiveZone";
			activeZone.StartWidth = ConvertToInternal(4);
			activeZone.EndWidth = ConvertToInternal(4);
			activeZone.Style = "ActiveStyle";
			activeZone.Active = false;
			activeZone.Expressions.Add(new ExpressionBinding("EndPoint", "r(0)"));
			activeZone.Expressions.Add(new ExpressionBinding("StartPoint", "r(Minimum, 0)"));

			externalPointer.Name = "ExternalPointer";
			externalPointer.EndWidth = 0;
			externalPointer.NeedlePoints.Add(new NeedlePoint(0.8, ConvertToInternal(16)));
			externalPointer.Expressions.Add(new ExpressionBinding("StartPoint", "r(7.08px)"));
			externalPointer.Expressions.Add(new ExpressionBinding("EndPoint", "r(-16px)"));
			// The style is chosen per render by expression: SliderStyle1Hot while Hot, else
			// SliderStyle1. Both names exist in the style list above.
			externalPointer.Expressions.Add(new ExpressionBinding("Style", "if(Hot, \"SliderStyle1Hot\", \"SliderStyle1\")"));

			internalPointer.Name = "InternalPointer";
			internalPointer.EndWidth = ConvertToInternal(8);
			internalPointer.StartWidth = ConvertToInternal(8);
			internalPointer.Expressions.Add(new ExpressionBinding("StartPoint", "r(2.67px)"));
			internalPointer.Expressions.Add(new ExpressionBinding("EndPoint", "r(-7.21px)"));
			internalPointer.Expressions.Add(new ExpressionBinding("Style", "if (Pressed, \"LedPressed\", \"Led\")"));

			label.Name = "Label";
			label.Size = new Vector(256, 22).ConvertUnits(
				Unit.Pixel,
				Unit.InternalUnit);
			label.Center = new Vector(128, 52).ConvertUnits(
				Unit.Pixel,
				Unit.InternalUnit);
			label.Text = "";
			label.Fill = new SolidFill(Color.Black);
			
			// A height of 64 sets the row pitch used in AttachSliders: 64 + 22 = 86 pixels per
			// widget.
			result.Size = new Size(256, 64);

			// New widgets start hidden, and AttachSlider shows them only once they are bound to a
			// slider name.
			result.Visible = false;
			result.InvalidateInterval = 0;
			return result;
		}

		private string GetTemplatesPath()
		{
			// Reads TemplatesPath from the current user's settings key. A missing key or a value
			// naming a folder that no longer exists both lead to the prompt below.
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser;
			Microsoft.Win32.RegistryKey settingsKey = key.OpenSubKey(@"Software\9Rays.Net\Instrumentation ModelKit\Settings");

			string templatesPath = string.Empty;
			if (settingsKey!=null)
			{
				templatesPath = (string)settingsKey.GetValue("TemplatesPath", "");
				if (!Directory.Exists(templatesPath))
				{
					templatesPath = string.Empty;
					// The key is closed and nulled so the prompt branch runs, just as if the key
					// were absent.
					settingsKey.Close();
					settingsKey = null;
				}
			}
			// If the user declines or cancels the folder dialog, an empty string is returned and
			// the tree stays empty.
			if (settingsKey==null)
				if (MessageBox.Show("Template path was not found. Set a new path?", Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question)==DialogResult.Yes)
			{
				using (FolderBrowserDialog fbDialog = new FolderBrowserDialog())
				{
					if (fbDialog.ShowDialog() == DialogResult.OK)
					{
						templatesPath = fbDialog.SelectedPath;
						// CreateSubKey opens the key for writing, or creates it, so the chosen
						// folder is remembered for the next start.
						settingsKey =key.CreateSubKey(@"Software\9Rays.Net\Instrumentation ModelKit\Settings");
						settingsKey.SetValue("TemplatesPath", templatesPath);
					}
				}
			}
			if (settingsKey!=null)
				settingsKey.Close();
			return templatesPath;
		}

		/// <summary>
		/// Recursive depth-first load: each level adds subfolders first, each followed by its own
		/// subtree, then the .imk files. The tree is Sorted, so the display order follows the
		/// labels.
		/// </summary>
		private void LoadTree(string path, TreeNodeCollection root)
		{
			string[] dirs = Directory.GetDirectories(path);
			if (dirs!=null && dirs.Length!=0)
				for (int i=0; i<dirs.Length; i++)
				{
					// Strips the parent prefix and separators from the full directory path, e.g.
					// path C:\T and dir C:\T\Gauges gives \Gauges, then Gauges.
					string relName = dirs[i].Replace(path, "");
					string nodeName = relName.Replace(System.IO.Path.DirectorySeparatorChar.ToString(), "");
					TreeNode node = new TreeNode(nodeName);
					node.Tag = false;
					node.ImageIndex = 0;
					node.SelectedImageIndex = 0;
					root.Add(node);
					LoadTree(dirs[i], node.Nodes);
				}
			string[] files = Directory.GetFiles(path, "*.imk");
			if (files!=null && files.Length!=0)
				for (int i=0; i<files.Length; i++)
				{
					// File nodes show the name without the .imk extension; GetFileName adds it
					// back when a path is needed.
					TreeNode node = new TreeNode(System.IO.Path.GetFileNameWithoutExtension(files[i]));
					root.Add(node);
					node.ImageIndex = 1;
					node.SelectedImageIndex = 1;
					node.Tag = true;
				}
			// Runs at each recursion level, so toolbar states stay in step with the tree after any
			// reload.
			UpdateForm();
		}

		/// <summary>
		/// Full path of a file node: its containing folder plus label plus .imk.
		/// </summary>
		private string GetFileName(TreeNode node)
		{
			return GetFilePath(node)+node.Text+".imk";
		}

		/// <summary>
		/// Returns the folder that contains the node, not the node's own path, ending with a
		/// separator. Example: node Dial under Gauges under Sets gives Path\Sets\Gauges\; a
		/// top-level node gives Path\.
		/// </summary>
		private string GetFilePath(TreeNode node)
		{
			TreeNode currNode = node.Parent;
			string result = string.Empty;
			while (currNode!=null)
			{
				result = currNode.Text + System.IO.Path.DirectorySeparatorChar+result;
				currNode = currNode.Parent;
			}
			return Path+System.IO.Path.DirectorySeparatorChar+result;
		}



		private void DetachSliders()
		{
			foreach(JalveVex.Instrumentation.Windows.Forms.IndicatorWidget w in widgets)
				DetachSlider(w);
			// Runs a full garbage collection after every widget has been unbound.
			System.GC.Collect();
		}

		private void DetachSlider(JalveVex.Instrumentation.Windows.Forms.IndicatorWidget w)
		{
			// Unbinds both event directions so a stale model slider cannot update a widget that
			// has been reused for another slider.
			w.SliderName = "";
			w.Visible = false;
			if (w.Tag!=null)
				((JalveVex.Instrumentation.Model.Slider)w.Tag).ValueChanged-=new JalveVex.Framework.Model.PropertyEventHandler(slider_ValueChanged);
			w.Tag = null;
			w.ValueChanged-=new JalveVex.Framework.Model.PropertyEventHandler(this.w_ValueChanged);
		}

		/// <summary>
		/// Pre-order walk: a SliderBase is listed before any sliders nested inside it, and only
		/// Composite elements are descended into or counted.
		/// </summary>
		private ArrayList GetSliderNames(JalveVex.Instrumentation.Model.Element element)
		{
			ArrayList result = new ArrayList();
			if (element is JalveVex.Instrumentation.Model.Composite)
			{
				if (element is SliderBase) 
					result.Add(element.Name);
				foreach(JalveVex.Instrumentation.Model.Element e in ((JalveVex.Instrumentation.Model.Composite)element).Elements)
					result.AddRange(GetSliderNames(e));
			}
			return result;
		}

		/// <summary>
		/// Widgets are pooled: only the shortfall between slider names and existing widgets is
		/// created, and surplus widgets stay hidden after DetachSliders. Widget i drives the i-th
		/// name in GetSliderNames order.
		/// </summary>
		private void AttachSliders()
		{
			ArrayList slidersNames = GetSliderNames(widget1.Instrument);
			int widgetCount = widgets.Count;
			for(int i=0; i<slidersNames.Count-widgetCount; i++)
			{
               IndicatorWidget w = CreateIndicatorWidget();
				// Widgets are stacked 22 pixels from the left, one row of 86 pixels each: index 0
				// at y = 22, 1 at 108, 2 at 194.
				w.Location = new Point(22, (i+widgetCount)*(w.Size.Height+22)+22);
				widgets.Add(w);
				widgetsPanel.Controls.Add(w);
			}
			for(int i=0; i<slidersNames.Count; i++)
			{
				JalveVex.Instrumentation.Windows.Forms.IndicatorWidget w = (JalveVex.Instrumentation.Windows.Forms.IndicatorWidget)widgets[i];
				AttachSlider(w, (string)slidersNames[i]);
			}
		}

		private void AttachSlider(JalveVex.Instrumentation.Windows.Forms.IndicatorWidget w, string sliderName)
		{
			// "Slider" is the name of the preview's own slider element from CreateIndicatorWidget,
			// not the model slider being bound.
			w.SliderName = "Slider";
			JalveVex.Instrumentation.Model.Slider slider = (JalveVex.Instrumentation.Model.Slider)widget1.Instrument.GetByName(sliderName);
			JalveVex.Instrumentation.Model.IScale scale = slider.Scale;
			JalveVex.Instrumentation.Model.Label label = (JalveVex.Instrumentation.Model.Label)w.Instrument.GetByName("Label");
			
			// A slider without a scale is shown disabled and bound to no events; its Tag stays
			// null, which DetachSlider checks for.
			if (scale!=null)
			{
				label.Text = slider.Name;
				// Range, step and current value are copied once here; later changes flow through
				// the two ValueChanged handlers.
				w.Minimum = slider.Scale.Minimum;
				w.Maximum = slider.Scale.Maximum;
				w.MainSlider.Step = slider.Step;
				w.Value = slider.Value;
				w.Enabled = true;
				w.Tag = slider;
				w.ValueChanged+=new JalveVex.Framework.Model.PropertyEventHandler(this.w_ValueChanged);
				slider.ValueChanged +=new JalveVex.Framework.Model.PropertyEventHandler(slider_ValueChanged);
			}
			else
			{
				w.Enabled = false;
				label.Text = "Non-used slider";
			}
			w.Visible = true;
		}

		#region Commands
		/// <summary>
		/// Label editing is turned on only for this edit and turned off again in
		/// treeView1_AfterLabelEdit.
		/// </summary>
		private void Rename(TreeNode node)
		{
			treeView1.LabelEdit = true;
			node.BeginEdit();
		}

		private void Delete(TreeNode node)
		{
			if (MessageBox.Show("Do you want to delete the \""+node.Text+"\"", "Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				try
				{
					// Files lose their attributes first, so a read-only file can still be deleted.
					// Only the file node is removed, with no reload.
					if ((bool)node.Tag)
					{
						string fileName = GetFileName(node);
						File.SetAttributes(fileName, FileAttributes.Normal);
						File.Delete(fileName);
						node.Remove();
					}
					else
					{
						string filePath = GetFilePath(node);
						try
						{
							Directory.Delete(filePath+node.Text, true);
						}
						finally
						{
							// Reloads the level even if the recursive delete failed partway, so
							// the tree matches what is left on disk. The exception then reaches
							// the outer catch.
							RefreshTail(filePath, node);
						}
					}
				}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, ex.GetType().Name);
			}
		}

		private void RefreshTail(string path, TreeNode node)
		{
			// The node's own level is reloaded: its parent's children, or the top-level nodes.
			// Clearing it also drops the current selection inside that level.
			TreeNodeCollection root = null;
			if (node.Parent == null)
				root = treeView1.Nodes;
			else
				root = node.Parent.Nodes;
			root.Clear();
			LoadTree(path, root);
		}

		private void AddFolder(TreeNode node)
		{
			try
			{
				// The new folder is created beside the selected node, in that node's containing
				// folder.
				string filePath = GetFilePath(node);
				string newName = "NewFolder";
				// Picks the first free name: NewFolder, then NewFolder1, NewFolder2 and so on. If
				// NewFolder and NewFolder1 exist, i stops at 2.
				if (Directory.Exists(filePath+newName))
				{
					int i = 1;
					while(Directory.Exists(filePath+newName+i.ToString()))
						i++;
					newName+=i.ToString();
				}
				Directory.CreateDirectory(filePath+newName);
				RefreshTail(filePath, node);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, ex.GetType().Name);
			}
		}


		private void AddInstrument(TreeNode node)
		{
			try
			{
				string filePath = GetFilePath(node);
				string newName = "NewInstrument";
				// Same naming scheme as AddFolder, checked against the .imk file names.
				if (File.Exists(filePath+newName+".imk"))
				{
					int i = 1;
					while(File.Exists(filePath+newName+i.ToString()+".imk"))
						i++;
					newName+=i.ToString();
				}
				XSerializationManager.Write(emptyInstrument, filePath+newName+".imk");
				RefreshTail(filePath, node);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, ex.GetType().Name);
			}
		}
		#endregion

		private void UpdateForm()
		{
			// Adding needs both a loaded root and a selection, because the new entry's folder is
			// taken from the selected node.
			TreeNode node = treeView1.SelectedNode;
			deleteToolBarButton.Enabled = node!=null;
			renameToolBarButton.Enabled = node!=null;
			addFolderToolBarButton.Enabled = Path!=string.Empty && node!=null;
			addInstrumentToolBarButton.Enabled = Path!=string.Empty && node!=null;
		}





		#endregion
		#region EventHandlers

		private void w_ValueChanged(object sender, JalveVex.Framework.Model.PropertyEventArgs args)
		{
			// The flag stays set while the model slider changes, so the slider_ValueChanged that
			// this assignment raises is ignored.
			changed_flag = true;
			JalveVex.Instrumentation.Windows.Forms.IndicatorWidget w = (JalveVex.Instrumentation.Windows.Forms.IndicatorWidget)sender;
			JalveVex.Instrumentation.Model.Slider s = (JalveVex.Instrumentation.Model.Slider)w.Tag;
			s.Value = w.Value;

			changed_flag = false;
		}

		private void slider_ValueChanged(object sender, JalveVex.Framework.Model.PropertyEventArgs args)
		{
			// Propagates model changes, e.g. from dragging inside widget1, to the bound widget.
			// Matching is by reference to the slider stored in Tag.
			if (!changed_flag)
				foreach(JalveVex.Instrumentation.Windows.Forms.IndicatorWidget w in widgets)
					if (w.Tag == sender)
				{
					w.Value = ((JalveVex.Instrumentation.Model.Slider)sender).Value;
					break;
				}
		}

		private void designerButton_Click(object sender, System.EventArgs e)
		{
		   JalveVex.Instrumentation.Model.Instrument instrument = widget1.Instrument;
           // With no instrument a fresh one named Instrument is edited; otherwise the widgets are
           // unbound first, since the instrument may be replaced.
           if (instrument == null) 
			{
		      instrument = new JalveVex.Instrumentation.Model.Instrument();
			  instrument.Name = "Instrument";
			}
           else 
			DetachSliders();

		   using (JalveVex.Instrumentation.Windows.Forms.Design.DesignerForm designer = new JalveVex.Instrumentation.Windows.Forms.Design.DesignerForm())
		   {
				// The designer works on a clone, so Cancel leaves widget1's instrument and the
				// bound widgets unchanged.
				designer.Instrument = (JalveVex.Instrumentation.Model.Instrument)XSerializationManager.Clone(instrument);
				if (designer.ShowDialog()==DialogResult.OK)
				{
					widget1.Instrument = designer.Instrument;
					// Saves to disk only when a readable file is selected; edits made on a
					// folder's empty instrument are shown but not written.
					if (currFilePath!=string.Empty)
						XSerializationManager.Write(widget1.Instrument, currFilePath);
				}
		   }
           // The current instrument is rebound after the dialog, whether the result was OK or not.
           if (widget1.Instrument!=null) 
				AttachSliders();
		}

		

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// Loads the tree before the commands are wired; the separator button keeps a null Tag
			// and is ignored on click.
			Path = GetTemplatesPath();
			renameToolBarButton.Tag = (ButtonAction)Rename;
			deleteToolBarButton.Tag = (ButtonAction)Delete;
			addFolderToolBarButton.Tag = (ButtonAction)AddFolder;
			addInstrumentToolBarButton.Tag = (ButtonAction)AddInstrument;
			UpdateForm();
		}

		private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Cleared first so a failed read or a folder selection cannot leave the designer
			// writing to the previous file.
			currFilePath = string.Empty;
			// Old bindings must be removed before widget1 gets a new instrument, because they
			// point at the old model sliders.
			DetachSliders();
			if ((bool)e.Node.Tag)
			{
				string fileName = GetFileName(e.Node);
				// A file that cannot be read is shown like in the constructor, and previews empty.
				try
				{
					widget1.Instrument = (JalveVex.Instrumentation.Model.Instrument)XSerializationManager.Read(fileName);
					widget1.Tag = fileName;
					currFilePath = fileName;
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.Message, ex.GetType().ToString());
					widget1.Instrument = emptyInstrument;
				}
			}
			else
				widget1.Instrument = emptyInstrument;
			AttachSliders();
			UpdateForm();
		}

		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Dispatches to the command stored in the button's Tag. Rename and Delete use the
			// selected node without a null check, but their buttons are disabled when nothing is
			// selected.
			if (e.Button.Tag!=null)
				((ButtonAction)e.Button.Tag)(treeView1.SelectedNode);
		}

		private void treeView1_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			try
			{
				// Label is null when the edit was cancelled or left unchanged; nothing is renamed
				// then.
				if (e.Label!=null)
				{
					string filePath = GetFilePath(e.Node);
					string oldName = filePath+e.Node.Text;
					string newName = filePath+e.Label;
					if (!(bool)e.Node.Tag)
					{
						// Same name or empty text cancels the edit so the label reverts; folders
						// are moved as whole directories.
						if (oldName!=newName && e.Label!=string.Empty)
							Directory.Move(oldName, newName);
						else
							e.CancelEdit=true;
					}
					else
					{
						oldName+=".imk";
						newName+=".imk";
						if (oldName!=newName && e.Label!=string.Empty)
							File.Move(oldName, newName);
						else
							e.CancelEdit = true;
					}

				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, ex.GetType().Name);
				// Cancelling restores the old label, so the tree keeps matching the disk after a
				// failed move.
				e.CancelEdit=true;

			}
			finally
			{
				// Editing is always switched off again, so labels become editable only through
				// Rename.
				treeView1.LabelEdit = false;
			}

		}

		private void treeView1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (treeView1.SelectedNode == null)
				return;
			// KeyData includes modifiers, so only plain F2 and plain Delete match; for example,
			// Shift+Delete is ignored.
			switch (e.KeyData)
			{
				case Keys.F2:
					Rename(treeView1.SelectedNode);
					e.Handled = true;
					break;
				case Keys.Delete:
					Delete(treeView1.SelectedNode);
					e.Handled = true;
					break;
			}
		}

		#endregion
	}
}
