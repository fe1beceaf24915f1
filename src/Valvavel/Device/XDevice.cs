using Valvavel.Comm;

namespace Valvavel.Device
{
	/// <summary>
	/// A device: a unit itself, with no parent, or a device on the unit that is its parent.
	/// </summary>
	public class XDevice
	{
		public XDevice(PhysicalDeviceInfo info, XDevice parentDevice)
		{
			Info = info;
			ParentDevice = parentDevice;
		}

		public PhysicalDeviceInfo Info { get; }

		public XDevice ParentDevice { get; }
	}
}
