/*
 * Edits an instrument in a dialog. A tree mirrors the element hierarchy, and each node's Tag holds
 * its element. Selecting a node puts that element in the PropertyGrid. Add and Remove change the
 * model's Elements lists directly, then rebuild the whole tree through FillTree, which reselects
 * the affected element and gives the instrument to the preview again so it repaints. Grid edits
 * refresh the selected node's text and the preview. The Instrument property must be set before Add
 * does anything, since add_Click ignores clicks while no instrument is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalveVex.Instrumentation.Model;

namespace JalveVex.Instrumentation.Windows.Forms.Design
{
	/// <summary>
	/// Builds and changes an instrument: the tree of its elements, an element of any model type
	/// added under the selected composite or the selected one removed, a PropertyGrid on the
	/// selection (the instrument's styles, the elements' expressions) and a live preview.
	/// </summary>
	public class DesignerForm : Form
	{
		private Instrument instrument;
		private TreeView tree = new TreeView();
		private ComboBox types = new ComboBox();
		private PropertyGrid grid = new PropertyGrid();
		private Widget preview = new Widget();

		public DesignerForm()
		{
			Text = "Instrument Designer";
			ClientSize = new Size(900, 500);
			StartPosition = FormStartPosition.CenterParent;

			Panel left = new Panel();
			left.Dock = DockStyle.Left;
			left.Width = 220;
			tree.Dock = DockStyle.Fill;
			tree.HideSelection = false;
			tree.AfterSelect += new TreeViewEventHandler(tree_AfterSelect);
			Panel tools = new Panel();
			tools.Dock = DockStyle.Top;
			tools.Height = 56;
			types.DropDownStyle = ComboBoxStyle.DropDownList;
			types.DisplayMember = "Name";
			types.SetBounds(4, 4, 212, 21);
			// The list holds the concrete Element subclasses from the model's assembly, leaving
			// out Instrument, which stays the root of the tree.
			foreach (Type type in typeof(Element).Assembly.GetTypes())
				if (type.IsSubclassOf(typeof(Element)) && !type.IsAbstract && type != typeof(Instrument))
					types.Items.Add(type);
			// Picking the first type up front gives add_Click a type to pass before the user
			// chooses one.
			types.SelectedIndex = 0;
			Button add = new Button();
			add.Text = "Add";
			add.SetBounds(4, 29, 104, 23);
			add.Click += new EventHandler(add_Click);
			Button remove = new Button();
			remove.Text = "Remove";
			remove.SetBounds(112, 29, 104, 23);
			remove.Click += new EventHandler(remove_Click);
			tools.Controls.AddRange(new Control[] { types, add, remove });
			left.Controls.Add(tree);
			// Docked siblings are laid out from the last one added back to the first, so the tool
			// strip takes the top 56 pixels and the tree fills the rest of the panel.
			left.Controls.Add(tools);

			grid.Dock = DockStyle.Right;
			grid.Width = 300;
			grid.PropertyValueChanged += new PropertyValueChangedEventHandler(grid_PropertyValueChanged);

			Panel bottom = new Panel();
			bottom.Dock = DockStyle.Bottom;
			bottom.Height = 36;
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(8, 6, 75, 23);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(89, 6, 75, 23);
			bottom.Controls.AddRange(new Control[] { ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;

			preview.Dock = DockStyle.Fill;
			// The preview is first in the list, so it is docked last and fills only the space left
			// by the grid on the right, the left panel and the bottom panel.
			Controls.AddRange(new Control[] { preview, grid, left, bottom });
		}

		public Instrument Instrument
		{
			get
			{
				return instrument;
			}
			set
			{
				// Setting the instrument also hands it to the preview and rebuilds the tree with
				// the instrument itself selected. A null instrument just empties the tree.
				instrument = value;
				preview.Instrument = value;
				FillTree(value);
			}
		}

		private Element Selected
		{
			get
			{
				// Each node's Tag is the element that CreateNode stored there, so the cast holds
				// for every node.
				return tree.SelectedNode == null ? null : (Element)tree.SelectedNode.Tag;
			}
		}

		/// <summary>
		/// Builds one node per element, depth first. Only Composite elements get child nodes.
		/// </summary>
		private TreeNode CreateNode(Element element)
		{
			TreeNode node = new TreeNode(element.ToString());
			node.Tag = element;
			Composite composite = element as Composite;
			if (composite != null)
				foreach (Element e in composite.Elements)
					node.Nodes.Add(CreateNode(e));
			return node;
		}

		/// <summary>
		/// Depth-first search that compares each Tag with the element by reference. It returns the
		/// first match, or null when nothing matches.
		/// </summary>
		private TreeNode FindNode(TreeNodeCollection nodes, Element element)
		{
			foreach (TreeNode node in nodes)
			{
				TreeNode found = node.Tag == element ? node : FindNode(node.Nodes, element);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// Shows the tree again and selects the element.
		/// </summary>
		private void FillTree(Element select)
		{
			tree.Nodes.Clear();
			if (instrument == null)
				return;
			tree.Nodes.Add(CreateNode(instrument));
			tree.ExpandAll();
			// Setting SelectedNode raises AfterSelect, which also fills the grid. The next line
			// sets the grid anyway, which covers the case where no node matched and SelectedNode
			// became null.
			tree.SelectedNode = FindNode(tree.Nodes, select);
			grid.SelectedObject = select;
			// Passing the same instrument again makes the Widget re-attach its slider handlers and
			// invalidate, so the preview shows the change.
			preview.Instrument = instrument;
		}

		private void tree_AfterSelect(object sender, TreeViewEventArgs e)
		{
			grid.SelectedObject = e.Node.Tag;
		}

		private void grid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			// Node text comes from ToString, so a renamed element shows in the tree at once
			// without a rebuild.
			if (tree.SelectedNode != null)
				tree.SelectedNode.Text = tree.SelectedNode.Tag.ToString();
			preview.Instrument = instrument;
		}

		/// <summary>
		/// Adds an element of the chosen type under the selected composite (beside another).
		/// </summary>
		public void AddElement(Type type)
		{
			// With nothing selected, the root is used. A selected composite receives the new
			// element; any other selection puts the new element into its parent, beside the
			// selection. For example, with a Ticks selected inside a Scale that holds 2 elements,
			// a new Ticks goes into that Scale and is named "Ticks3".
			Element selected = Selected == null ? instrument : Selected;
			Composite target = selected as Composite != null ? (Composite)selected : selected.Parent;
			Element element = (Element)Activator.CreateInstance(type);
			element.Name = type.Name + (target.Elements.Count + 1);
			target.Elements.Add(element);
			FillTree(element);
		}

		private void add_Click(object sender, EventArgs e)
		{
			if (instrument != null)
				AddElement((Type)types.SelectedItem);
		}

		private void remove_Click(object sender, EventArgs e)
		{
			// An element without a parent, which is the root instrument, is never removed. After a
			// removal the parent becomes the selection.
			Element selected = Selected;
			if (selected != null && selected.Parent != null)
			{
				Composite parent = selected.Parent;
				parent.Elements.Remove(selected);
				FillTree(parent);
			}
		}
	}
}
