/*
 * Bundles one physical and one virtual device description as public fields.
 */
using Valvavel.Comm;

public class PluginDeviceInfo
{
	public PhysicalDeviceInfo PhysicalDeviceInfo;

	public VirtualDeviceInfo VirtualDeviceInfo;
}
