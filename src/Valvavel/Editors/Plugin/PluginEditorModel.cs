using System;
using System.Text;
using System.Threading;
using Valvavel.Device;

namespace Valvavel.Editors.Plugin
{
	/// <summary>
	/// The editor's side of the device bound to one plug-in instance.
	/// </summary>
	public abstract class PluginEditorModel : IDisposable
	{
		/// <summary>
		/// The open preset dump, null when none is open.
		/// </summary>
		private byte[] _presetDump;

		protected PluginEditorModel(XDevice virtualDevice)
		{
			VirtualDevice = virtualDevice;
		}

		public event EventHandler<PluginParamEventArgs> ParamChanged;

		public XDevice VirtualDevice { get; }

		/// <summary>
		/// Opens a dump of the named preset; a null name dumps the current program.
		/// </summary>
		public void BeginPresetDump(string name)
		{
			_presetDump = Encoding.ASCII.GetBytes(name ?? string.Empty);
		}

		/// <summary>
		/// Sends the open dump to the device and closes it; with none open nothing is sent.
		/// </summary>
		public void CommitPresetDumpDeferred()
		{
			byte[] dump = Interlocked.Exchange(ref _presetDump, null);
			if (dump != null)
			{
				SendPresetDump(dump);
			}
		}

		public abstract void Dispose();

		protected abstract void SendPresetDump(byte[] dump);

		protected void OnParamChanged(int index, float value)
		{
			ParamChanged?.Invoke(this, new PluginParamEventArgs(index, value));
		}
	}
}
