/*
 * An enum of three drawing modes, numbered consecutively from zero.
 */
namespace VSTGUI
{
	internal enum CDrawMode
	{
		kCopyMode = 0,
		kOrMode = 1,
		kXorMode = 2
	}
}
