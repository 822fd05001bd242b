using ElneRex.Net.Win32;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace ElneRex.Net
{
	/// <summary>
	/// Wrap c++ dll by c# code.
	/// </summary>
	public class Proxy
	{
		/// <summary>
		/// Recognize from 8bit image.
		/// </summary>
        /// <param name="image">Bmp image must indicate 8bit or 24bit. </param>
		/// <returns>Result of type json. </returns>
		public static string RecogFromBMPToJSON(Image image)
		{
			// The image is re-encoded as a complete BMP file, headers included, and the engine
			// receives the address of those bytes.
			var imgPtr = Utils.ConvertImageToIntPtr(image);
			var json = NativeMethods.RecogFromBMPToJSON(imgPtr);
			Marshal.FreeHGlobal(imgPtr);
			return json;
		}

		/// <summary>
		/// Recognize from 8bit image.
		/// </summary>
		/// <param name="image"> Bmp image must indicate 8bit or 24bit. </param>
		/// <returns> Structure of container information.</returns>
		/// <exception cref="ExternalException"></exception>
		public static Data.ContainerCodeData RecogFromBMP(Image image)
		{
			var imgPtr = Utils.ConvertImageToIntPtr(image);

			// alloc unmanaged struct memory
			IntPtr unmanagedStructPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(new Data.ContainerCodeData()));
			// The output block is zero-filled before the call (StructureToPtr skips the null pPlate
			// array), so fields the engine leaves untouched read back as zero or empty.
			var zeros = new byte[Marshal.SizeOf(typeof(Data.ContainerCodeData))];
			Marshal.Copy(zeros, 0, unmanagedStructPtr, zeros.Length);
			Marshal.StructureToPtr(new Data.ContainerCodeData(), unmanagedStructPtr, false);

			Data.InitSet iniSet = new Data.InitSet();

			var result = NativeMethods.RecogFromBMP(imgPtr,ref iniSet,unmanagedStructPtr);
			Marshal.FreeHGlobal(imgPtr);

			// get back Result structure
			Data.ContainerCodeData containerCodeData = (Data.ContainerCodeData)Marshal.PtrToStructure(unmanagedStructPtr, typeof(Data.ContainerCodeData));

			// free unmanaged struct memory
			Marshal.FreeCoTaskMem(unmanagedStructPtr);

			// Codes -9, -8 and -7 carry fixed messages, and -4 to -1 use the text returned in
			// msgLicense. Every other value, zero or positive included, returns the data.
			switch (result)
			{
				case -9:
					throw new ExternalException("Its not 8 or 24bit image");

				case -8: 
                                  throw new ExternalException("Not found plate region");

				case -7:
					throw new ExternalException("Not plate region");


				case -4:
				case -3:  
				case -2: 
				case -1: 
					throw new ExternalException(containerCodeData.msgLicense);


				default:
					return containerCodeData;
			}
		}

	}





}
