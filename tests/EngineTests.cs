/*
 * Tests draw container codes as black text on a white bitmap, pass them to Proxy, and check the
 * decoded codes, the check-digit flags, the JSON form, the engine's error messages, and that
 * repeated calls keep the working set within bounds.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using ElneRex.Net;
using Xunit;

// One class, so that no other recognition runs while a test changes TESSDATA_PREFIX.
public class EngineTests
{
	static Bitmap Draw(string text, PixelFormat format = PixelFormat.Format24bppRgb)
	{
		// Height grows 50 pixels for each text line, so two lines give a 480 by 160 bitmap.
		var image = new Bitmap(480, 60 + 50 * text.Split('\n').Length, format);
		using (var graphics = Graphics.FromImage(image))
		using (var font = new Font("DejaVu Sans", 28))
		{
			graphics.Clear(Color.White);
			graphics.DrawString(text, font, Brushes.Black, 20, 20);
		}
		return image;
	}

	[Fact]
	public void RecogFromBMPResultIsFirstCodeWithPassingCheckDigit()
	{
		// The first code's check digit fails while the second passes, so Result skips to the
		// second code.
		var data = Proxy.RecogFromBMP(Draw("CSQU 305438 4\nMSKU 123456 5"));
		Assert.Equal(2, data.nPlate);
		Assert.Equal("CSQU3054384", data.pPlate[0].szLicense);
		Assert.False(data.pPlate[0].bCheckSum);
		Assert.Equal("MSKU1234565", data.Result);

		// With 3 as its last digit this code fails its check, so Result is null; the JSON test
		// uses 2 for the same code.
		Assert.Null(Proxy.RecogFromBMP(Draw("TGHU 987654 3")).Result);
	}

	[Fact]
	public void RecognitionReleasesTheImageBuffer()
	{
		var image = new Bitmap(1000, 1000, PixelFormat.Format32bppArgb); // 4 MB a call
		long Used() { GC.Collect(); return System.Diagnostics.Process.GetCurrentProcess().WorkingSet64; }
		// A warm-up call comes before the baseline, so one-time allocations are not counted as
		// growth.
		Proxy.RecogFromBMPToJSON(image);
		var before = Used();
		for (int i = 0; i < 10; i++)
		{
			Proxy.RecogFromBMPToJSON(image);
			// RecogFromBMP refuses the 32-bit image while the JSON call accepts it, so each round
			// exercises both paths.
			Assert.Throws<ExternalException>(() => Proxy.RecogFromBMP(image));
		}
		// 30 << 20 is 30 MB; ten rounds of two 4 MB buffers would add about 80 MB if none were
		// released.
		Assert.InRange(Used() - before, long.MinValue, 30 << 20);
	}

	[Fact]
	public void RecogFromBMPToJSONCarriesTheCode()
	{
		Assert.Contains("\"szLicense\":\"TGHU9876542\"", Proxy.RecogFromBMPToJSON(Draw("TGHU 987654 2")));
	}

	[Fact]
	public void RecogFromBMPThrowsOnEngineErrors()
	{
		Assert.Equal("Its not 8 or 24bit image", Assert.Throws<ExternalException>(() => Proxy.RecogFromBMP(Draw("CSQU 305438 3", PixelFormat.Format32bppArgb))).Message);
		Assert.Equal("Not found plate region", Assert.Throws<ExternalException>(() => Proxy.RecogFromBMP(Draw(""))).Message);
		Assert.Equal("Not plate region", Assert.Throws<ExternalException>(() => Proxy.RecogFromBMP(Draw("Hello world"))).Message);

		// A new, empty directory serves as TESSDATA_PREFIX, so the engine finds no data, and its
		// error message names that path.
		var empty = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		var previous = Environment.GetEnvironmentVariable("TESSDATA_PREFIX");
		Environment.SetEnvironmentVariable("TESSDATA_PREFIX", empty);
		try
		{
			Assert.Contains(empty, Assert.Throws<ExternalException>(() => Proxy.RecogFromBMP(Draw("CSQU 305438 3"))).Message);
		}
		finally
		{
			// Restoring the variable in finally keeps later tests on the original data path;
			// Delete succeeds because the directory stays empty.
			Environment.SetEnvironmentVariable("TESSDATA_PREFIX", previous);
			Directory.Delete(empty);
		}
	}
}
