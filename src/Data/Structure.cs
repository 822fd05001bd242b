/*
 * Sequential-layout structs mirror native memory blocks for plate recognition, so field order and
 * the fixed array and string sizes set each struct's marshalled size. ContainerCodeData holds a
 * fixed run of License entries, each with text, score fields and Rect boxes, while InitSet carries
 * recognition settings.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ElneRex.Net.Data
{
	[StructLayout(LayoutKind.Sequential)]
	public struct ContainerCodeData
	{
		public int nPlate;
		/// <summary>
		/// The array is marshalled inline with exactly 10 License entries.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
		public License[] pPlate;
		public int nProcTime;
	    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
		public string msgLicense;
		/// <summary>
		/// Picks the first entry whose bCheckSum is true. With no such entry, the default License
		/// gives a null szLicense, and a null pPlate makes Where throw.
		/// </summary>
		public string Result => pPlate.Where(x=>x.bCheckSum).FirstOrDefault().szLicense;
	}
	[StructLayout(LayoutKind.Sequential)]
	public struct Rect
	{
		public int left;
		public int top;
		public int right;
		public int bottom;

		public Rect(int left, int top, int right, int bottom) : this()
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}
	}
	internal struct InitSet
	{
		public Rect RoiRect;

		public int nLetterHeightMin;
		public int nLetterHeightMax;
		public int skewAng;
		public int mode;
	}
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct License
	{
		public int nLetNum;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
		public string szLicense; //wchar_t		
		public float pfDist;
		public int nTrust;
		public int aveH;

		public bool bCheckSum;
		public byte Type;
		public byte bBkColor;
		public Rect rtPlate;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
		public Rect[] blob;
		public byte bCarColor;
		public byte bCarColDp;
	}

}
