/*
 * Connects the editor model to an Mx300Device: unit parameter changes become ParamChanged events,
 * preset dumps go out through Send, and disposal detaches the device.
 */
using Valvavel.Device.Mx;

namespace Valvavel.Editors.Plugin.Mx
{
	public class Mx300PluginEditorModel : PluginEditorModel
	{
		private readonly Mx300Device _device;

		public Mx300PluginEditorModel(Mx300Device device)
			: base(device)
		{
			_device = device;
			_device.ParameterChanged += OnParamChanged;
		}

		public override void Dispose()
		{
			_device.Dispose();
		}

		protected override void SendPresetDump(byte[] dump)
		{
			_device.Send(dump);
		}
	}
}
