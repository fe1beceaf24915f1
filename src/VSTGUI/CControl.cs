using System.Runtime.InteropServices;

namespace VSTGUI
{
	/// <summary>
	/// Used only as a pointer; nothing reads its fields.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct CControl
	{
	}
}
