using System;
using Valvavel.Comm;

namespace Valvavel.Device.Mx
{
	/// <summary>
	/// The device of this effect's kind on one unit. What it sends goes to the unit as one message
	/// that starts with its header; the unit's parameter changes come back through ParameterChanged
	/// until it is disposed.
	/// </summary>
	public class Mx300Device : XDevice, IDisposable
	{
		private readonly DeviceMessageHeader _header;

		public Mx300Device(XDevice unit, DeviceMessageHeader header)
			: base(unit.Info, unit)
		{
			_header = header;
			HardwareUnit.ParameterChanged += UnitParameterChanged;
		}

		public event Action<int, float> ParameterChanged;

		public void Send(byte[] data)
		{
			byte[] message = new byte[3 + data.Length];
			message[0] = (byte)_header.ManufacturerID;
			message[1] = (byte)_header.FamilyID;
			message[2] = (byte)_header.ProductID;
			data.CopyTo(message, 3);
			HardwareUnit.Send(ParentDevice.Info.Guid, message);
		}

		public void Dispose()
		{
			HardwareUnit.ParameterChanged -= UnitParameterChanged;
		}

		private void UnitParameterChanged(Guid unit, int index, float value)
		{
			if (unit == ParentDevice.Info.Guid)
			{
				ParameterChanged?.Invoke(index, value);
			}
		}
	}
}
