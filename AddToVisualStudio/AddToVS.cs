using System;
using System.Collections;
using System.IO;
using EnvDTE;

namespace AddToVisualStudio
{
	public class AddToVS
	{
		
		public static void Start(Hashtable parameters)
		{
			string toolBoxTabName = (string)parameters["ProductName"];

			try
			{
				// True means uninstall: the existing tab is still removed, but no new tab is
				// created.
				bool uninstall = (bool)parameters["Action"];

				DTE dteObject = InitDTE();
				if (dteObject != null)
				{
					try
					{
						//Get the existing tab in the toolbox
						ToolBoxTab tab = GetToolBoxTab(toolBoxTabName, dteObject);
						// Any existing tab of this name is removed first, so a reinstall never
						// duplicates it.
						if(tab != null)
						{
							RemoveToolBox(tab);
							tab = null;
						}

						ArrayList componentsPaths = (ArrayList)parameters["DllNames"];
						if(!uninstall)
						{
							tab = CreateToolBoxTab(toolBoxTabName, dteObject);
							//Add the control DLL to the tab
							foreach(string path in componentsPaths)
							{
								AddLibToToolBox(path, tab);
							}
						}
					}
					finally
					{
						// Quits the instance started by InitDTE even when tab work throws, so no
						// background environment is left running.
						dteObject.Quit();
						dteObject = null;
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Create a new toolbox tab of the given Name
		/// </summary>
		private static ToolBoxTab CreateToolBoxTab(string name, DTE dteObject)
		{
			Window toolBoxWindow = dteObject.Windows.Item(Constants.vsWindowKindToolbox);
			ToolBox tb = (ToolBox)toolBoxWindow.Object;
			ToolBoxTabs tbTabs = tb.ToolBoxTabs;
			//Add a new tab
			ToolBoxTab tabNew = tbTabs.Add(name);

			toolBoxWindow.Visible = true;
			toolBoxWindow.DTE.ExecuteCommand("View.PropertiesWindow", "");	
			  
			return tabNew;
		}

		/// <summary>
		/// Find the toolbox tab of the given Name
		/// </summary>
		private static ToolBoxTab GetToolBoxTab(string name, DTE dteObject)
		{
			try
			{
				Window toolBoxWindow = dteObject.Windows.Item(Constants.vsWindowKindToolbox);
				ToolBox tb = (ToolBox)toolBoxWindow.Object;
				ToolBoxTabs tbTabs = tb.ToolBoxTabs;
				ToolBoxTab tab = null;
				// Tab collection indexes are 1-based; the first tab whose name matches exactly is
				// returned.
				for (int i = 1; i <= tbTabs.Count; i++)
				{
					tab = tbTabs.Item(i);
					if (tab.Name.Equals(name))
					{
						return tab;
					}

				}
			}			
			catch{}
			return null;
		}

		/// <summary>
		/// Add the controls in the given dll to the given toolbox tab
		/// </summary>
		private static void AddLibToToolBox(string pathToLib, ToolBoxTab toolBoxTab)
		{
			try
			{
				if(File.Exists(pathToLib) && toolBoxTab != null)
				{
					toolBoxTab.Activate();
					// Selects the tab's first item before adding; throws when the tab is empty,
					// and the outer catch then skips this library without adding it.
					toolBoxTab.ToolBoxItems.Item(1).Select();
					toolBoxTab.ToolBoxItems.Add(toolBoxTab.Name, pathToLib, vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
				}
			}
			catch{}
		}

		/// <summary>
		/// Remove the toolbox tab.
		/// </summary>
		private static void RemoveToolBox(ToolBoxTab toolBoxTab)
		{
			try
			{
				// Deletes from the last item down because the collection is 1-based and shrinks on
				// each delete; a failing item is skipped so the tab delete still runs.
				for (int i = toolBoxTab.ToolBoxItems.Count; i >= 1; i--)
				{
					try
					{
						toolBoxTab.ToolBoxItems.Item(i).Delete();
					}
					catch
					{
					}
				}

				toolBoxTab.Delete();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Initiate the DTE, so that we have access to visual studio object
		/// </summary>
		private static DTE InitDTE()
		{
			try
			{
				Type dteType = System.Type.GetTypeFromProgID("VisualStudio.DTE");
				// Yields null on failure, so Start skips all toolbox work.
				return Activator.CreateInstance(dteType) as DTE; 
			}
			catch
			{
				return null;
			}
		}

	}
}
