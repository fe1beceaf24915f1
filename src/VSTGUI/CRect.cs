/*
 * Copies a 16-byte rectangle from source to destination by moving its four 32-bit integers through
 * raw pointers.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VSTGUI
{
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct CRect
	{
		[SpecialName]
		public static unsafe void Assign(CRect* destination, CRect* source)
		{
			int* target = (int*)destination;
			int* origin = (int*)source;
			target[0] = origin[0];
			target[1] = origin[1];
			target[2] = origin[2];
			target[3] = origin[3];
		}
	}
}
