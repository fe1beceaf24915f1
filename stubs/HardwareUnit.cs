// Stand-in for the hardware units attached to this machine, which are not here. The units are
// listed from the PROGRAM_UNITS environment variable, "Name=GUID;Name=GUID" (unset: none
// attached); what is sent to a unit is recorded and printed, and ReportParameterChange plays a
// knob turned on a unit.
using System;
using System.Collections.Generic;
using Valvavel.Comm;

public static class HardwareUnit
{
	public const string UnitsSetting = "PROGRAM_UNITS";

	/// <summary>
	/// Every message received, with the GUID of the unit it was sent to; lock it to read it.
	/// </summary>
	public static readonly List<KeyValuePair<Guid, byte[]>> Received = new List<KeyValuePair<Guid, byte[]>>();

	public static event Action<Guid, int, float> ParameterChanged;

	public static PluginDeviceInfo[] GetAttachedUnits()
	{
		List<PluginDeviceInfo> units = new List<PluginDeviceInfo>();
		string setting = Environment.GetEnvironmentVariable(UnitsSetting) ?? string.Empty;
		foreach (string unit in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] nameAndGuid = unit.Split('=');
			units.Add(new PluginDeviceInfo { PhysicalDeviceInfo = new PhysicalDeviceInfo(nameAndGuid[0], new Guid(nameAndGuid[1])) });
		}
		return units.ToArray();
	}

	public static void Send(Guid unit, byte[] message)
	{
		lock (Received)
		{
			Received.Add(new KeyValuePair<Guid, byte[]>(unit, message));
		}
		Console.WriteLine("unit {0} received {1}", unit, BitConverter.ToString(message));
	}

	public static void ReportParameterChange(Guid unit, int index, float value)
	{
		ParameterChanged?.Invoke(unit, index, value);
	}
}
