/*
 * Forwards managed event and timer callbacks to Module1, passing the native EffectBase pointer
 * captured at construction for the parameter and timer paths.
 */
using System;

internal class ManagedEventProxy
{
	private unsafe EffectBase* _pReceiver;

	/// <summary>
	/// The pointer is stored as given and never checked for null.
	/// </summary>
	public unsafe ManagedEventProxy(EffectBase* pReceiver)
	{
		_pReceiver = pReceiver;
	}

	public unsafe void EditorModelParamChanged(object sender, Valvavel.Editors.Plugin.PluginParamEventArgs args)
	{
		Module1.ReceivePluginParamEvent(_pReceiver, sender, args);
	}

	public void UnhandledException(object sender, UnhandledExceptionEventArgs args)
	{
		Module1.UnhandledException(sender, args);
	}

	public unsafe void ProgramChangedTimerElapsed(object state)
	{
		Module1.OnPresetDumpTimer(_pReceiver, state);
	}
}
