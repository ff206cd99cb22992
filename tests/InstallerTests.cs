/*
 * Runs the built RegComponents.exe under mono against a temporary copy of a Windows folder tree
 * and checks how install and uninstall edit the copied machine.config. Run quotes each argument
 * and returns standard output and error as one string. Assemblies lists the assembly names from
 * the compilation assemblies section in document order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Xunit;

namespace JalveVex.Tests
{
	public class InstallerTests
	{
		/// <summary>
		/// This is four levels up from the test output directory, which is where the stubs folder
		/// is looked for.
		/// </summary>
		static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

		// Runs RegComponents.exe as the README starts it: MONO_IOMAP=all and stubs/ on PATH.
		static string Run(params string[] args)
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono", "RegComponents.exe \"" + string.Join("\" \"", args) + "\"");
			psi.WorkingDirectory = AppContext.BaseDirectory;
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["PATH"] = Path.Combine(Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
			using (Process p = Process.Start(psi))
			{
				// Output and error text are joined, so callers can search either one for messages.
				string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
				p.WaitForExit();
				return output;
			}
		}

		static string[] Assemblies(string config)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(config);
			XmlNodeList nodes = doc.SelectNodes("/configuration/system.web/compilation/assemblies/add/@assembly");
			string[] result = new string[nodes.Count];
			for (int i = 0; i < nodes.Count; i++)
				result[i] = nodes[i].Value.Split(',')[0];
			return result;
		}

		[Fact]
		public void InstallAddsEveryDllAndUninstallRemovesThem()
		{
			string dir = Path.Combine(Path.GetTempPath(), "regtest" + Guid.NewGuid().ToString("N"));
			string windows = Path.Combine(dir, "windows");
			string dlls = Path.Combine(dir, "dlls");
			string config = Path.Combine(windows, "Microsoft.NET/Framework/v1.1.4322/CONFIG/machine.config");
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			Directory.CreateDirectory(dlls);
			File.Copy(Path.Combine(Root, "stubs/windows/Microsoft.NET/Framework/v1.1.4322/CONFIG/machine.config"), config);
			File.Copy(Path.Combine(AppContext.BaseDirectory, "JalveVex.Framework.Connectivity.dll"), Path.Combine(dlls, "JalveVex.Framework.Connectivity.dll"));
			File.Copy(Path.Combine(AppContext.BaseDirectory, "AddToVisualStudio.dll"), Path.Combine(dlls, "AddToVisualStudio.dll"));

			// Installing appends one entry per dll in the dll folder after the existing System
			// entry.
			Run("i", windows, dlls, dir, dir, "1", "1", "1");
			Assert.Equal(new[] { "System", "JalveVex.Framework.Connectivity", "AddToVisualStudio" }, Assemblies(config));

			// Installing a second time must not duplicate entries, so the count stays at three.
			Run("i", windows, dlls, dir, dir, "1", "1", "1");
			Assert.Equal(3, Assemblies(config).Length);

			// uninstall removes the web folder's virtual directory rather than making it again
			string output = Run("u", windows, dlls, dir, dir);
			Assert.Equal(new[] { "System" }, Assemblies(config));
			Assert.Contains("rmwebdir", output);
			Assert.DoesNotContain("mkwebdir", output);

			string before = File.ReadAllText(config);
			// With too few arguments the tool is expected to fail with IndexOutOfRangeException
			// and leave the config text exactly as it was before the call.
			string err = Run("i", windows, dlls);
			Assert.Contains("IndexOutOfRangeException", err);
			Assert.Equal(before, File.ReadAllText(config));
		}
	}
}
