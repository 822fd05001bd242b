/*
 * For each picture path, prints the first code whose check digit passes and every code with its
 * check-digit status, then the JSON form; an ExternalException from RecogFromBMP is printed as a
 * refusal, and the JSON call still runs after it.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using ElneRex.Net;

// Reads the container codes in each picture file named on the command line.
static class Program
{
	static void Main(string[] args)
	{
		foreach (var path in args)
		{
			Console.WriteLine(path);
			using (var image = Image.FromFile(path))
			{
				try
				{
					var data = Proxy.RecogFromBMP(image);
					// Result stays null when no code passes its check digit.
					Console.WriteLine("  Result: " + (data.Result ?? "(no code passed its check digit)"));
					// nPlate is the count of filled entries in pPlate.
					for (int i = 0; i < data.nPlate; i++)
						Console.WriteLine("  " + data.pPlate[i].szLicense + (data.pPlate[i].bCheckSum ? "  check digit passed" : "  check digit failed"));
				}
				catch (ExternalException e)
				{
					Console.WriteLine("  Refused: " + e.Message);
				}
				Console.WriteLine("  JSON: " + Proxy.RecogFromBMPToJSON(image));
			}
		}
	}
}
