/*
 * Loads the plug-in through its entry once per instance and exposes the AEffect entry points as
 * typed calls. Every audioMaster request is recorded for tests to read. Test parallelization is
 * off because the unit setting in the environment and HardwareUnit.Received are shared by the
 * whole process.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the VST host for the tests: calls the plug-in's entry with its own audioMaster, which
/// records what the plug-in asks, and calls the AEffect's functions as a host does.
/// </summary>
internal unsafe sealed class PluginHost : IDisposable
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate IntPtr AudioMasterProc(AEffect* effect, int opcode, int index, IntPtr value, void* ptr, float opt);

	public readonly List<string> Calls = new List<string>();

	public readonly AEffect* Effect;

	/// <summary>
	/// Keeps the delegate reachable; native code holds only its function pointer, which stops
	/// working once the delegate is collected.
	/// </summary>
	private readonly AudioMasterProc _audioMaster;

	public PluginHost(params string[] units)
	{
		// With no units, string.Join gives an empty string, which removes the variable, so one
		// test's units do not carry into the next.
		Environment.SetEnvironmentVariable(HardwareUnit.UnitsSetting, string.Join(";", units));
		_audioMaster = AudioMaster;
		Effect = (AEffect*)Module1.VSTPluginMain(Marshal.GetFunctionPointerForDelegate(_audioMaster));
	}

	public EffectBase* Base => (EffectBase*)Effect->@object;

	public IntPtr Dispatch(int opcode, int index = 0, long value = 0, void* ptr = null, float opt = 0f)
	{
		// Casts the stored pointer to the cdecl dispatcher signature; value is widened to IntPtr
		// for the native call.
		var dispatcher = (delegate* unmanaged[Cdecl]<AEffect*, int, int, IntPtr, void*, float, IntPtr>)Effect->dispatcher;
		return dispatcher(Effect, opcode, index, (IntPtr)value, ptr, opt);
	}

	public string DispatchString(int opcode)
	{
		sbyte* buffer = stackalloc sbyte[80];
		Dispatch(opcode, ptr: buffer);
		return new string(buffer);
	}

	public float GetParameter(int index)
	{
		var getParameter = (delegate* unmanaged[Cdecl]<AEffect*, int, float>)Effect->getParameter;
		return getParameter(Effect, index);
	}

	public void SetParameter(int index, float value)
	{
		var setParameter = (delegate* unmanaged[Cdecl]<AEffect*, int, float, void>)Effect->setParameter;
		setParameter(Effect, index, value);
	}

	public static float GuidParameter(Guid guid, int index)
	{
		// ToByteArray gives 16 bytes, so indices 0 to 3 cover the GUID; index 2 reads bytes 8 to
		// 11 as a float.
		return BitConverter.ToSingle(guid.ToByteArray(), index * 4);
	}

	public void Dispose()
	{
		// Opcode 1 is sent on dispose; afterwards the unit-change test sees no further callbacks.
		Dispatch(1);
	}

	private IntPtr AudioMaster(AEffect* effect, int opcode, int index, IntPtr value, void* ptr, float opt)
	{
		lock (Calls)
		{
			// Records "opcode index opt", for example "0 2 0.5"; every request is answered with
			// zero.
			Calls.Add(opcode + " " + index + " " + opt);
		}
		return IntPtr.Zero;
	}
}
