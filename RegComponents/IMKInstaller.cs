/*
 * Installs or uninstalls a set of assemblies, driven by command-line arguments. Main stores the
 * folder arguments in a shared dictionary that every later step reads. Install and Uninstall then
 * run the same three steps in the same order: edit the assembly list in machine.config, pass two
 * DLL paths to AddToVisualStudio.AddToVS.Start, and start a web-directory script. Each step
 * catches its own exceptions and writes them to standard error, so a failure in one step does not
 * stop the next.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;

namespace RegComponents
{
	public class IMKInstaller
		{
		/// <summary>
		/// Filled once by Main before any other method runs; every other method reads its values by
		/// key.
		/// </summary>
		static StringDictionary Parameters=new StringDictionary();

		[STAThread]
		static void Main(string[] arg)
			{
			// If there are too few arguments, the index error is caught here and logged, and
			// nothing is installed or removed.
			try
				{
				Parameters.Add("windowsfolder", arg[1]);
				Parameters.Add("dllfolders", arg[2]);
				Parameters.Add("execfolder", arg[3]);
				Parameters.Add("webfolders", arg[4]);
				
				// Any first argument other than "i" selects uninstall, which needs only arguments
				// 1 to 4.
				if(arg[0]=="i")
					{
					Parameters.Add("installtogac", arg[5]);
					Parameters.Add("installtovs", arg[6]);
					Parameters.Add("installtodelphi", arg[7]);
					Install();
					}
				else
					{
					Uninstall();
					}
				}
			catch(Exception e)
				{
				writeLog(e, "");
				}
			}

		private static void Install()
			{
			try
				{
				// An empty installtogac or installtovs argument passes true, so that step removes
				// entries instead of adding them.
				WriteToMachineConfig(Parameters["installtogac"]=="");
				InstallToVS(Parameters["installtovs"]=="");

				WebExamples("mkwebdir.vbs");
				}
			catch(Exception e)
				{
				writeLog(e, "");
				}
			}

		private static void Uninstall()
			{
			try
				{
				WriteToMachineConfig(true);
				InstallToVS(true);
				WebExamples("rmwebdir.vbs");
				}
			catch(Exception e)
				{
				writeLog(e, "");
				}
			}


		
		private static void InstallToDelphi8()
			{
			}

		private static void InstallToDelphi2005()
			{
			}

		private static void InstallToVS(bool uninstall)
			{
			try
				{
				Hashtable hash=new Hashtable();
				ArrayList al=new ArrayList();
				string dlls=Parameters["dllfolders"];
				// These two paths and the action flag are the only input passed to AddToVS.Start.
				al.Add(dlls+@"\JalveVex.Instrumentation.dll");
				al.Add(dlls+@"\JalveVex.Instrumentation.Web.dll");
				hash.Add("ProductName", "Instrumentation ModelKit");
				hash.Add("Action", uninstall);
				hash.Add("DllNames", al);
				AddToVisualStudio.AddToVS.Start(hash);
				}
			catch(Exception e)
				{
				writeLog(e, "");
				}
			}
		
		
		//starts the web server's script for the web folder: mkwebdir.vbs makes its virtual
		//directory, rmwebdir.vbs removes it
		private static void WebExamples(string script)
			{
			try
				{
				string wwwroot=Parameters["webfolders"];
				string execdir=Parameters["execfolder"];
				
		// The script runs from execfolder and is not waited on, so any failure inside the script
		// is not logged here.
		ProcessStartInfo psi=new ProcessStartInfo(script, "-c localhost -w 1 -v \""+wwwroot+"\"");
		psi.ErrorDialog=false;
		psi.WindowStyle=ProcessWindowStyle.Hidden;
		psi.WorkingDirectory=execdir;
		Process.Start(psi);
				}
			catch(Exception e)
				{
				writeLog(e, "");
				}
			}
			
		//add or remove assemblies to machine.config file
		private static void WriteToMachineConfig(bool remove)
			{
			try
				{
				string windowsfolder=Parameters["windowsfolder"];
				// The path is fixed to the v1.1.4322 framework folder under the given Windows
				// folder.
				string fn=windowsfolder+"\\Microsoft.NET\\Framework\\v1.1.4322\\CONFIG\\machine.config";
				
				XmlDocument doc=new XmlDocument();
				doc.Load(fn);
				XmlElement root=doc.DocumentElement;
				
				XmlElement node=GetNode(root, "system.web");
				// If system.web, compilation or assemblies is missing, the method returns without
				// saving, so the file is left unchanged.
				if(node!=null)
					{
					node=GetNode(node, "compilation");
					if(node!=null)
						{
						node=GetNode(node, "assemblies");
						if(node!=null)
							{
							string path=Parameters["dllfolders"];
							// Each DLL is loaded only to read its full name; a DLL that fails to
							// load is logged and skipped, and the rest are still processed.
							string[] fns=Directory.GetFiles(path, "*.dll");
							for(int i=0; i<fns.Length; i++)
								try
									{
									Assembly a=Assembly.LoadFrom(fns[i]);
									AddAssembly(node, a.FullName, remove);
									}
								catch(Exception e)
									{
									writeLog(e, "");
									}
							// The file is saved once, after all DLLs are handled.
							doc.Save(fn);
							}
						}
					}
				}
			catch(Exception e)
				{
				writeLog(e, "");
				}
			}
		
		/// <summary>
		/// Only direct children are searched, and the first match is returned.
		/// </summary>
		private static XmlElement GetNode(XmlElement node, string nodeName)
			{
			for(int i=0; i<node.ChildNodes.Count; i++)
				if(node.ChildNodes[i].Name==nodeName)
					return (XmlElement)node.ChildNodes[i];
			return null;
			}
		
		private static void AddAssembly(XmlElement node, string assemblyName, bool remove)
			{
			// remove, from the last child back, so a removed child does not end the walk
			for(int i=node.ChildNodes.Count-1; i>=0; i--)
				{
				try
					{
					XmlElement n=node.ChildNodes[i] as XmlElement;
					if(n!=null)
						{
						string s=n.GetAttribute("assembly");
						if(s.Split(new char[]{','})[0]==assemblyName.Split(new char[]{','})[0])
							node.RemoveChild(n);
						}
					}
				catch(Exception e)
					{
					writeLog(e, "");
					}
				}
			
			// write
			if(!remove)
				{
				XmlDocument doc=node.OwnerDocument;
				XmlElement add=doc.CreateElement("add");
				XmlAttribute a=doc.CreateAttribute("assembly");
				a.Value=assemblyName;
				add.Attributes.Append(a);
				node.AppendChild(add);
				}
			}
		
		private static void writeLog(Exception e, string message)
			{
			// Every caller passes an empty message, so only the exception text is written.
			Console.Error.WriteLine(message+e);
			}
		}
}
