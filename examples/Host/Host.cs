/*
 * Loads VSTPluginMain by reflection, hands it a cdecl pointer to HostCallback, and takes the
 * dispatcher and getParameter pointers from the AEffect it returns. Main then calls the dispatcher
 * with a fixed sequence of opcodes, printing each answer. It packs parameters 0 to 3 into the
 * bound unit's GUID so it can play a knob turn on that unit.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// A small VST host: loads the plug-in's entry, then drives the effect through its AEffect as a
/// host does, printing each answer and what the plug-in asks of the host.
/// </summary>
internal static unsafe class Host
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate IntPtr AudioMasterProc(IntPtr effect, int opcode, int index, IntPtr value, IntPtr ptr, float opt);

	/// <summary>
	/// The AEffect's fields up to its unique ID, as the VST 2 SDK lays them out.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	private struct AEffect
	{
		public int magic;
		public IntPtr dispatcher, process, setParameter, getParameter;
		public int numPrograms, numParams, numInputs, numOutputs, flags;
		public IntPtr resvd1, resvd2;
		public int initialDelay, realQualities, offQualities;
		public float ioRatio;
		public IntPtr @object, user;
		public int uniqueID;
	}

	/// <summary>
	/// Held in a static field so the delegate stays reachable while the plug-in keeps the pointer
	/// made from it.
	/// </summary>
	private static readonly AudioMasterProc AudioMaster = HostCallback;

	private static IntPtr _effect;

	private static delegate* unmanaged[Cdecl]<IntPtr, int, int, IntPtr, IntPtr, float, IntPtr> _dispatcher;

	private static IntPtr HostCallback(IntPtr effect, int opcode, int index, IntPtr value, IntPtr ptr, float opt)
	{
		if (opcode == 0)
		{
			Console.WriteLine("host: automate parameter {0} to {1}", index, opt);
		}
		else if (opcode == 3)
		{
			Console.WriteLine("host: idle");
		}
		return opcode == 1 ? (IntPtr)2400 : IntPtr.Zero;
	}

	private static IntPtr Dispatch(string name, int opcode, int index = 0, long value = 0, IntPtr ptr = default(IntPtr), float opt = 0f)
	{
		IntPtr answer = _dispatcher(_effect, opcode, index, (IntPtr)value, ptr, opt);
		Console.WriteLine("{0}: {1}", name, answer);
		return answer;
	}

	private static void DispatchString(string name, int opcode)
	{
		IntPtr buffer = Marshal.AllocHGlobal(80);
		// An empty string in case the plug-in writes nothing into the 80-byte buffer for this
		// opcode.
		Marshal.WriteByte(buffer, 0);
		_dispatcher(_effect, opcode, 0, IntPtr.Zero, buffer, 0f);
		Console.WriteLine("{0}: \"{1}\"", name, Marshal.PtrToStringAnsi(buffer));
		Marshal.FreeHGlobal(buffer);
	}

	private static void Main()
	{
		var entry = typeof(HardwareUnit).Assembly.GetType("Module1").GetMethod("VSTPluginMain");
		_effect = (IntPtr)entry.Invoke(null, new object[] { Marshal.GetFunctionPointerForDelegate(AudioMaster) });
		AEffect* aeffect = (AEffect*)_effect;
		Console.WriteLine("magic {0:X8}, programs {1}, parameters {2}, inputs {3}, outputs {4}, flags {5}, unique ID {6:X8}", aeffect->magic, aeffect->numPrograms, aeffect->numParams, aeffect->numInputs, aeffect->numOutputs, aeffect->flags, aeffect->uniqueID);
		_dispatcher = (delegate* unmanaged[Cdecl]<IntPtr, int, int, IntPtr, IntPtr, float, IntPtr>)aeffect->dispatcher;
		var getParameter = (delegate* unmanaged[Cdecl]<IntPtr, int, float>)aeffect->getParameter;

		Dispatch("open", 0);
		Dispatch("sample rate 48000", 10, opt: 48000f);
		Dispatch("block size 512", 11, value: 512);
		DispatchString("effect name", 45);
		DispatchString("vendor", 47);
		DispatchString("product", 48);
		Dispatch("vendor version", 49);
		Dispatch("VST version", 58);
		Dispatch("category", 35);
		// A pointer-sized slot for the ERect pointer that the plug-in's GetRect receives; it is
		// freed without being read.
		IntPtr rect = Marshal.AllocHGlobal(IntPtr.Size);
		Dispatch("edit get rect", 13, ptr: rect);
		Marshal.FreeHGlobal(rect);
		using (Form window = new Form())
		{
			// Reading Handle creates the form's native window, whose handle the plug-in receives
			// as ptr.
			Dispatch("edit open", 14, ptr: window.Handle);
			for (int i = 0; i < 3; i++)
			{
				Dispatch("edit idle", 19);
			}
			byte[] guid = new byte[16];
			for (int i = 0; i < 4; i++)
			{
				float parameter = getParameter(_effect, i);
				Console.WriteLine("parameter {0}: {1}", i, parameter);
				// Each float fills four bytes, at offsets 0, 4, 8 and 12; parameter 2, for
				// example, lands in bytes 8 to 11.
				BitConverter.GetBytes(parameter).CopyTo(guid, i * 4);
			}
			Console.WriteLine("bound unit: {0}", new Guid(guid));
			Dispatch("begin set program", 67);
			Dispatch("set program 3", 2, value: 3);
			Dispatch("end set program", 68);
			Dispatch("get program", 3);
			Console.WriteLine("unit: parameter 1 turned to 0.5");
			// Only an Mx300Device whose parent unit has this GUID passes the change on to its
			// editor model.
			HardwareUnit.ReportParameterChange(new Guid(guid), 1, 0.5f);
			// Gives the one-shot timer that opcode 2 armed for 200 ms time to fire before the
			// editor closes.
			Thread.Sleep(1000);
			Dispatch("edit close", 15);
		}
		// Must come last: the plug-in frees the effect here, so _effect is no longer valid.
		Dispatch("close", 1);
	}
}
