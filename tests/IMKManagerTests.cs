/*
 * Drives the IMK manager's main form without showing it, calling its private handlers and reading
 * its private fields by reflection. Each test gets a new temporary folder holding Two.imk, which
 * is the slider instrument plus a second guide whose slider is named Slider2, and the form's Path
 * is pointed at that folder. Select plays the tree selection that loads a file into the preview
 * widget and into the per-slider control widgets that the tests then inspect.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using IMKManager;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Serialization;
using JalveVex.Instrumentation.Model;
using JalveVex.Instrumentation.Windows.Forms;
using JalveVex.Instrumentation.Windows.Forms.Design;
using Xunit;

namespace JalveVex.Tests
{
	public class IMKManagerTests
	{
		/// <summary>
		/// A new folder per test instance keeps files that one test creates, renames or corrupts
		/// out of the other tests.
		/// </summary>
		string dir = Path.Combine(Path.GetTempPath(), "imk" + Guid.NewGuid().ToString("N"));
		MainForm form = new MainForm();

		public IMKManagerTests()
		{
			Directory.CreateDirectory(dir);
			Instrument instrument = InstrumentTests.SliderInstrument();
			// The clone is moved 100 units down and its slider is renamed, so the saved file has
			// two sliders with distinct names and positions.
			Guide second = (Guide)XSerializationManager.Clone(instrument.GetByName("Guide"));
			((Composite)second.Elements[0]).Elements[2].Name = "Slider2";
			second.StartPoint += new Vector(0, 100);
			second.EndPoint += new Vector(0, 100);
			instrument.Elements.Add(second);
			XSerializationManager.Write(instrument, Path.Combine(dir, "Two.imk"));
			form.Path = dir;
		}

		static object Call(object target, string name, params object[] args)
		{
			return typeof(MainForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
		}

		T Field<T>(string name)
		{
			return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		TreeNode Select(string text)
		{
			TreeView tree = Field<TreeView>("treeView1");
			foreach (TreeNode node in tree.Nodes)
				if (node.Text == text)
				{
					// The AfterSelect handler is invoked directly rather than by selecting through
					// the control. Only top-level nodes are searched, and null is returned when no
					// node has the text.
					Call(form, "treeView1_AfterSelect", tree, new TreeViewEventArgs(node));
					return node;
				}
			return null;
		}

		[Fact]
		public void SelectedImkGetsOneControlWidgetPerSliderBothWays()
		{
			Select("Two");
			ArrayList widgets = Field<ArrayList>("widgets");
			Instrument preview = Field<Widget>("widget1").Instrument;
			Assert.Equal(2, widgets.Count);
			// The second widget is bound to Slider2: its Tag is the preview's slider, a value set
			// on either side shows on the other, and the first widget keeps 0.
			IndicatorWidget control = (IndicatorWidget)widgets[1];
			Slider slider = (Slider)preview.GetByName("Slider2");
			Assert.Same(slider, control.Tag);
			control.Value = 30;
			Assert.Equal(30, slider.Value);
			slider.Value = 60;
			Assert.Equal(60, control.Value);
			Assert.Equal(0, ((IndicatorWidget)widgets[0]).Value);
		}

		[Fact]
		public void AddFolderAndInstrumentBesideNodeAndEmptyRenameIsCancelled()
		{
			TreeNode node = Select("Two");
			Call(form, "AddFolder", node);
			// The second AddFolder beside the same node has to produce NewFolder1, because
			// NewFolder already exists.
			Call(form, "AddFolder", node);
			Call(form, "AddInstrument", node);
			Assert.True(Directory.Exists(Path.Combine(dir, "NewFolder")));
			Assert.True(Directory.Exists(Path.Combine(dir, "NewFolder1")));
			Assert.IsType<Instrument>(XSerializationManager.Read(Path.Combine(dir, "NewInstrument.imk")));

			node = Select("Two");
			// Reading Handle forces the tree's window to be created before the label edit starts.
			Assert.NotEqual(IntPtr.Zero, Field<TreeView>("treeView1").Handle);
			Call(form, "Rename", node);
			NodeLabelEditEventArgs empty = new NodeLabelEditEventArgs(node, "");
			// An empty label must cancel the edit and leave Two.imk in place, while a non-empty
			// label renames the file to the new text plus .imk.
			Call(form, "treeView1_AfterLabelEdit", null, empty);
			Assert.True(empty.CancelEdit);
			Assert.True(File.Exists(Path.Combine(dir, "Two.imk")));
			Call(form, "treeView1_AfterLabelEdit", null, new NodeLabelEditEventArgs(node, "Three"));
			Assert.True(File.Exists(Path.Combine(dir, "Three.imk")));
		}

		[Fact]
		public void UnreadableImkIsReportedAndPreviewsEmpty()
		{
			File.WriteAllText(Path.Combine(dir, "Bad.imk"), "not an instrument");
			form.Path = dir + Path.DirectorySeparatorChar;
			Select("Two");
			// The failure on Bad.imk is expected to surface as a window titled with the
			// XmlException type name. The timer closes that window once it appears.
			WhenOpen(open =>
			{
				if (open.Text != typeof(System.Xml.XmlException).ToString())
					return false;
				open.Close();
				return true;
			});
			Select("Bad");
			// After the failed read, the preview falls back to Instrument.EmptyInstrument and
			// every control widget is hidden.
			Assert.Same(Instrument.EmptyInstrument, Field<Widget>("widget1").Instrument);
			foreach (IndicatorWidget control in Field<ArrayList>("widgets"))
				Assert.False(control.Visible);
		}

		// Hands each open form to handle, from a timer, until handle takes one.
		static void WhenOpen(Func<Form, bool> handle)
		{
			// A Windows Forms timer ticks on the thread's message loop, so the handler also runs
			// while a modal dialog is pumping messages.
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += (sender, args) =>
			{
				foreach (Form open in Application.OpenForms)
					if (handle(open))
					{
						timer.Stop();
						break;
					}
			};
			timer.Start();
		}

		// Runs Run Designer, and in its dialog adds a label and ends with the result.
		void RunDesigner(DialogResult result)
		{
			WhenOpen(open =>
			{
				DesignerForm designer = open as DesignerForm;
				if (designer == null)
					return false;
				designer.AddElement(typeof(JalveVex.Instrumentation.Model.Label));
				designer.DialogResult = result;
				return true;
			});
			Call(form, "designerButton_Click", null, EventArgs.Empty);
		}

		[Fact]
		public void RunDesignerEditsACopyAndOkSavesIt()
		{
			Select("Two");
			Widget widget1 = Field<Widget>("widget1");
			Instrument original = widget1.Instrument;
			// Cancel must keep the preview's original instance with its four elements. OK must
			// swap in the edited copy with five elements, keep two slider widgets, and write the
			// copy to Two.imk, while the original object stays unchanged.
			RunDesigner(DialogResult.Cancel);
			Assert.Same(original, widget1.Instrument);
			Assert.Equal(4, original.Elements.Count);

			RunDesigner(DialogResult.OK);
			Assert.NotSame(original, widget1.Instrument);
			Assert.Equal(4, original.Elements.Count);
			Assert.Equal(5, widget1.Instrument.Elements.Count);
			Assert.Equal(2, Field<ArrayList>("widgets").Count);
			Instrument saved = (Instrument)XSerializationManager.Read(Path.Combine(dir, "Two.imk"));
			Assert.Equal(5, saved.Elements.Count);
		}
	}
}
