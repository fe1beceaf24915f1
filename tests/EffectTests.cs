/*
 * Drives the plug-in through PluginHost the way a VST host would, and checks the answers: the
 * AEffect fields the entry fills in, replies to dispatcher opcodes, settings written into the
 * effect, program and GUID parameters, editor open and close, and callbacks to the host. Tests
 * that involve hardware pass Unit to the constructor and dispatch opcode 19. They then inspect
 * HardwareUnit.Received or host.Calls, clearing or polling the shared list as needed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Valvavel.Editors.Plugin;
using Xunit;

public unsafe class EffectTests
{
	/// <summary>
	/// Setting for one hardware unit; the GUID after the equals sign matches UnitGuid, which tests
	/// use to recognise messages and callbacks for this unit.
	/// </summary>
	private const string Unit = "Rack=11111111-2222-3333-4444-555555555555";

	private static readonly Guid UnitGuid = new Guid("11111111-2222-3333-4444-555555555555");

	[Fact]
	public void EntryGivesTheAEffect()
	{
		using (PluginHost host = new PluginHost())
		{
			Assert.Equal(0x56737450, host.Effect->magic);
			Assert.True(host.Effect->@object != null);
			Assert.Equal(11, host.Effect->programCount);
			Assert.Equal(4, host.Effect->paramCount);
			Assert.Equal(0x50726F67, host.Effect->uniqueId);
			Assert.Equal(2, host.Effect->inputCount);
			Assert.Equal(2, host.Effect->outputCount);
			// Flags is exactly 1 at creation; EditorAnswersAsWritten shows this bit follows
			// whether an editor is set.
			Assert.Equal(1, host.Effect->flags);
			Assert.True(host.Effect->dispatcher != null && host.Effect->process != null && host.Effect->setParameter != null && host.Effect->getParameter != null);
		}
	}

	[Fact]
	public void IdentityAnswersWithinTheLimits()
	{
		using (PluginHost host = new PluginHost())
		{
			// Each string reply is whatever the plug-in writes as NUL-terminated text into
			// DispatchString's 80-byte buffer.
			Assert.Equal("Program", host.DispatchString(45));
			Assert.Equal("Program developers", host.DispatchString(47));
			Assert.Equal("Program device editor", host.DispatchString(48));
			Assert.Equal((IntPtr)1000, host.Dispatch(49));
			Assert.Equal((IntPtr)2300, host.Dispatch(58));
			Assert.Equal((IntPtr)1, host.Dispatch(35));
			// Opcode 51 takes a NUL-terminated query string through ptr; the plug-in answers zero
			// to this one.
			fixed (byte* text = new byte[] { (byte)'b', (byte)'y', (byte)'p', (byte)'a', (byte)'s', (byte)'s', 0 })
			{
				Assert.Equal(IntPtr.Zero, host.Dispatch(51, ptr: text));
			}
		}
	}

	[Fact]
	public void HostSettingsAreKeptAsWritten()
	{
		using (PluginHost host = new PluginHost())
		{
			// Points straight at the plug-in's AudioEffect, so stored settings can be read without
			// the dispatcher.
			AudioEffect* effect = &host.Base->effectX.effect;
			host.Dispatch(0);
			host.Dispatch(10, opt: 48000f);
			host.Dispatch(11, value: 512);
			Assert.Equal(48000f, Module1.GetSampleRate(effect));
			Assert.Equal(512, Module1.GetBlockSize(effect));
			// Opcode 43 carries both settings at once, block size in value and sample rate in opt,
			// replacing the 48000 and 512 just set.
			host.Dispatch(43, value: 256, opt: 96000f);
			Assert.Equal(96000f, effect->sampleRate);
			Assert.Equal(256, effect->blockSize);
			Assert.Equal(IntPtr.Zero, host.Dispatch(12, value: 0));
			Assert.Equal(IntPtr.Zero, host.Dispatch(12, value: 1));
			Assert.Equal((IntPtr)44100, host.Dispatch(73, value: 44100));
			// Each of these opcodes answers zero even with a non-zero value.
			foreach (int opcode in new[] { 23, 24, 44, 71, 72, 74, 78, 79 })
			{
				Assert.Equal(IntPtr.Zero, host.Dispatch(opcode, value: 1));
			}
		}
	}

	[Fact]
	public void ProgramNameIsTheCurrentRecords()
	{
		using (PluginHost host = new PluginHost())
		{
			// Program records are 136 bytes apart, so record 3 starts 408 bytes into programs; the
			// test relies on the byte after "Hall" already being zero.
			byte* record = ((MX300Effect*)host.Base)->programs + 3 * 136;
			record[0] = (byte)'H';
			record[1] = (byte)'a';
			record[2] = (byte)'l';
			record[3] = (byte)'l';
			// Selects program 3; opcode 3 reads the index back and opcode 5 returns the current
			// record's name.
			host.Dispatch(2, value: 3);
			Assert.Equal((IntPtr)3, host.Dispatch(3));
			Assert.Equal("Hall", host.DispatchString(5));
		}
	}

	[Fact]
	public void GuidParametersRoundTrip()
	{
		Guid guid = new Guid("0a1b2c3d-4e5f-6071-8293-a4b5c6d7e8f9");
		using (PluginHost host = new PluginHost())
		{
			// Each parameter carries four GUID bytes as a float bit pattern, so setting all four
			// rebuilds the whole device GUID.
			for (int i = 0; i < 4; i++)
			{
				host.SetParameter(i, PluginHost.GuidParameter(guid, i));
			}
			Assert.Equal(guid, Module1.GetDeviceGuid(host.Base));
			Assert.Equal(PluginHost.GuidParameter(guid, 2), host.GetParameter(2));
		}
	}

	[Fact]
	public void ProgramChangeSendsThePresetDump()
	{
		using (PluginHost host = new PluginHost(Unit))
		{
			host.Dispatch(19);
			// Opening may already have queued messages; clearing under the list's lock leaves only
			// what the program change sends.
			lock (HardwareUnit.Received)
			{
				HardwareUnit.Received.Clear();
			}
			// Opcode 67 answers 1; the program set between it and opcode 68 results in a single
			// dump.
			Assert.Equal((IntPtr)1, host.Dispatch(67));
			host.Dispatch(2, value: 3);
			host.Dispatch(68);
			// Sending is not synchronous, so this polls every 50 ms, up to 100 times (about 5 s),
			// before asserting.
			for (int wait = 0; wait < 100 && HardwareUnit.Received.Count == 0; wait++)
			{
				Thread.Sleep(50);
			}
			lock (HardwareUnit.Received)
			{
				KeyValuePair<Guid, byte[]> message = Assert.Single(HardwareUnit.Received);
				Assert.Equal(UnitGuid, message.Key);
				// The dump holds the three header bytes and nothing after them.
				Assert.Equal(new byte[] { 0x06, 26, 5 }, message.Value);
			}
		}
	}

	[Fact]
	public void UnitParameterChangeReachesTheHostUntilClose()
	{
		// Not in a using block, so Dispose can run partway through the test.
		PluginHost host = new PluginHost(Unit);
		host.Dispatch(19);
		// A change reported for another GUID is dropped; only the matching unit's change reaches
		// audioMaster, as opcode 0 with index 2 and opt 0.5.
		HardwareUnit.ReportParameterChange(Guid.NewGuid(), 1, 0.75f);
		HardwareUnit.ReportParameterChange(UnitGuid, 2, 0.5f);
		Assert.Equal(new[] { "0 2 0.5" }, host.Calls);
		host.Dispose();
		// After Dispose, reports are no longer forwarded, so Calls keeps its single entry.
		HardwareUnit.ReportParameterChange(UnitGuid, 2, 0.25f);
		Assert.Single(host.Calls);
	}

	[Fact]
	public void EditorAnswersAsWritten()
	{
		using (PluginHost host = new PluginHost())
		{
			AudioEffect* effect = &host.Base->effectX.effect;
			AEffEditor* editor = effect->editor;
			ERect* rect = null;
			// Opcode 13 writes into rect a pointer to the editor's own rect field.
			Assert.Equal((IntPtr)1, host.Dispatch(13, ptr: &rect));
			Assert.True(rect == &((AEffGUIEditor*)editor)->rect);
			// After opcode 14 the editor reports open; after opcode 15 it reports closed.
			Assert.Equal(IntPtr.Zero, host.Dispatch(14, ptr: editor));
			Assert.True(Module1.IsOpen(editor));
			host.Dispatch(19);
			host.Dispatch(15);
			Assert.False(Module1.IsOpen(editor));
			Assert.Equal((IntPtr)1, host.Dispatch(61, value: 2));
			Assert.Equal(2, Module1.qj);
			Assert.Equal(IntPtr.Zero, host.Dispatch(59, 'a'));
			Assert.Equal(IntPtr.Zero, host.Dispatch(60, 'a'));
			// Flag bit 1 follows whether an editor is set: removing it clears the bit and
			// restoring it sets the bit again.
			Module1.SetEditor(effect, null);
			Assert.Equal(0, host.Effect->flags);
			Module1.SetEditor(effect, editor);
			Assert.Equal(1, host.Effect->flags);
		}
	}

	[Fact]
	public void MasterIdleAsksTheHostForIdle()
	{
		using (PluginHost host = new PluginHost())
		{
			// MasterIdle makes exactly one host request, opcode 3 with index and opt zero.
			Module1.MasterIdle(&host.Base->effectX);
			Assert.Equal(new[] { "3 0 0" }, host.Calls);
		}
		// A default AudioEffectX has no host callback; the test only requires MasterIdle to return
		// without throwing.
		AudioEffectX withoutHost = default(AudioEffectX);
		Module1.MasterIdle(&withoutHost);
	}

	[Fact]
	public void SpeakerArrangementsAreNulledAndFreed()
	{
		using (PluginHost host = new PluginHost())
		{
			// Non-null values show that opcode 69 overwrites both pointers with null; the input
			// pointer's address travels in value.
			VstSpeakerArrangement* input = (VstSpeakerArrangement*)8;
			VstSpeakerArrangement* output = input;
			Assert.Equal(IntPtr.Zero, host.Dispatch(69, value: (long)&input, ptr: &output));
			Assert.True(input == null && output == null);
			// DeallocateArrangement frees the block and nulls the pointer; a second call on the
			// now-null pointer still returns true.
			VstSpeakerArrangement* arrangement = (VstSpeakerArrangement*)Module1.@new(16);
			Assert.True(Module1.DeallocateArrangement(&host.Base->effectX, &arrangement));
			Assert.True(arrangement == null);
			Assert.True(Module1.DeallocateArrangement(&host.Base->effectX, &arrangement));
		}
	}

	[Fact]
	public void UnhandledExceptionsReachTheProxy()
	{
		using (PluginHost host = new PluginHost())
		{
			// Reads AppDomain's non-public UnhandledException delegate by reflection; creating the
			// host must have left a ManagedEventProxy handler last in the list, and invoking it
			// with a non-terminating event must not throw.
			var handlers = (UnhandledExceptionEventHandler)typeof(AppDomain).GetField("UnhandledException", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(AppDomain.CurrentDomain);
			Delegate last = handlers.GetInvocationList()[handlers.GetInvocationList().Length - 1];
			Assert.IsType<ManagedEventProxy>(last.Target);
			last.DynamicInvoke(null, new UnhandledExceptionEventArgs(new Exception(), false));
		}
	}
}
