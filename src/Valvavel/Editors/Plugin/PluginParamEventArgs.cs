using System;

namespace Valvavel.Editors.Plugin
{
	/// <summary>
	/// A parameter of the plug-in that changed on the device: its index and new value.
	/// </summary>
	public class PluginParamEventArgs : EventArgs
	{
		public PluginParamEventArgs(int index, float value)
		{
			Index = index;
			Value = value;
		}

		public int Index { get; }

		public float Value { get; }
	}
}
