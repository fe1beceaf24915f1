/*
 * A class with no members, so its instances carry no data.
 */
namespace Valvavel.Comm
{
	public class VirtualDeviceInfo
	{
	}
}
