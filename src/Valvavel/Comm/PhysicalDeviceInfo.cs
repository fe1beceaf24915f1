using System;

namespace Valvavel.Comm
{
	/// <summary>
	/// One attached unit: its name and the GUID that identifies it.
	/// </summary>
	public class PhysicalDeviceInfo
	{
		public PhysicalDeviceInfo(string name, Guid guid)
		{
			Name = name;
			Guid = guid;
		}

		public string Name { get; }

		public Guid Guid { get; }

		public override string ToString()
		{
			return Name;
		}
	}
}
