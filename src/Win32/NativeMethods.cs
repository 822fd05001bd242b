using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace ElneRex.Net.Win32
{
	/// <summary>
	/// Every entry point uses StdCall. The Data structs are passed by layout, so field order and
	/// sizes must match the native side.
	/// </summary>
	internal class NativeMethods
	{
		// 라이센스 초기화 함수
		[DllImport(@"ElneRex_OCR.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern bool InitEngine();

		// 라이센스 해제 함수 
		[DllImport(@"ElneRex_OCR.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern bool FreeEngine();

		// 입력한 이미지에 대한 번호판 인식 함수
		[DllImport(@"ElneRex_OCR.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int Recognition(IntPtr pImage, int nWidth, int nHeight, int nBitCount, ref Data.InitSet iniSet, IntPtr refData);
																															   
		// Recognize bmp image order by json
		[DllImport(@"ElneRex_OCR.dll", CallingConvention = CallingConvention.StdCall)]
		[return: MarshalAs(UnmanagedType.LPWStr)]
		public static extern string RecogFromBMPToJSON(IntPtr pImage);

		// Recognize bmp image
		[DllImport(@"ElneRex_OCR.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int RecogFromBMP(IntPtr pImage,ref Data.InitSet iniSet, IntPtr refData);
	}
	public static class Utils
	{
		/// <summary>
		/// Convert image object to IntPtr object
		/// </summary>
		/// <param name="image">image object</param>
		/// <returns>converted IntPtr object, to be released with Marshal.FreeHGlobal</returns>
		public static IntPtr ConvertImageToIntPtr(Image image)
		{
			byte[] buff = null;
			using (MemoryStream ms = new MemoryStream()) //using IDisposable
			{
				// Saving as Bmp puts the file and bitmap headers ahead of the pixel rows, so the
				// pointer addresses a whole file, not raw pixels.
				image.Save(ms, ImageFormat.Bmp);
				buff = ms.ToArray();
			}
			// The bytes are copied to unmanaged memory, which the garbage collector never moves, so
			// the returned address stays valid while native code reads it, until the caller frees it.
			IntPtr ptr = Marshal.AllocHGlobal(buff.Length);
			Marshal.Copy(buff, 0, ptr, buff.Length);

			return ptr;
		}
	}
}
