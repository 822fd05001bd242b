/*
 * Checks that the pointer from ConvertImageToIntPtr starts at a whole BMP file: "BM" in the first
 * two bytes, and 24 at offset 28, the info header's bit count after the 14-byte file header.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using ElneRex.Net.Win32;
using Xunit;

public class UtilsTests
{
	[Fact]
	public void ConvertImageToIntPtrAddressesWholeBmpFile()
	{
		using (var image = new Bitmap(8, 4, PixelFormat.Format24bppRgb))
		{
			var header = new byte[30];
			Marshal.Copy(Utils.ConvertImageToIntPtr(image), header, 0, header.Length);
			Assert.Equal((byte)'B', header[0]);
			Assert.Equal((byte)'M', header[1]);
			Assert.Equal(24, header[28]);
		}
	}
}
