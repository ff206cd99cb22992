using System.Drawing;
using System.Windows.Forms;
using JalveVex.Framework.Connectivity;

namespace Examples
{
	/// <summary>
	/// A PropertyGrid over an object with an ItemInfo property: the grid shows it through
	/// ItemInfoTypeConverter and edits it as text or with ItemBrowser (the "..." button).
	/// </summary>
	public class ConnectivityExample
	{
		public class Binding
		{
			private ItemInfo item = new ItemInfo("Tank1.Level", typeof(double), AccessRights.All);
			private ItemInfo alarm = ItemInfo.Empty;

			public ItemInfo Item
			{
				get { return item; }
				set { item = value; }
			}

			public ItemInfo Alarm
			{
				get { return alarm; }
				set { alarm = value; }
			}
		}

		public static void Run()
		{
			Form form = new Form();
			form.Text = "ItemInfo";
			form.ClientSize = new Size(320, 200);
			PropertyGrid grid = new PropertyGrid();
			grid.Dock = DockStyle.Fill;
			grid.SelectedObject = new Binding();
			form.Controls.Add(grid);
			Application.Run(form);
		}
	}
}
