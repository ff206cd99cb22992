using System;

namespace Examples
{
	/// <summary>
	/// Starts the example of one library, chosen by the first argument.
	/// </summary>
	public class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			switch (args.Length > 0 ? args[0] : "")
			{
				case "connectivity":
					ConnectivityExample.Run();
					break;
				case "export":
					ExportExample.Run();
					break;
				case "viewing":
					ViewingExample.Run();
					break;
				case "instrument":
					InstrumentExample.Run(args[1]);
					break;
				default:
					Console.Error.WriteLine("usage: Examples.exe connectivity|export|viewing|instrument <file.imk>");
					break;
			}
		}
	}
}
