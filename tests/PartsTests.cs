/*
 * Calls Module1 helpers and the MX300 editor model directly, mostly without the dispatcher. It
 * covers flag setters and quality counts on the effect, draw-mode changes seen through a
 * device-context int, small drawing and string utilities, the device header and warning pane, and
 * when the preset dump is sent. Several tests build the native structures they need in stack
 * memory or default structs, then read the bytes back.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Valvavel.Comm;
using Valvavel.Device;
using Valvavel.Device.Mx;
using Valvavel.Editors.Plugin.Mx;
using VSTGUI;
using Xunit;

public unsafe class PartsTests
{
	[Fact]
	public void EachFlagSetterTouchesOnlyItsBit()
	{
		using (PluginHost host = new PluginHost())
		{
			AudioEffectX* effectX = &host.Base->effectX;
			AudioEffect* effect = &effectX->effect;
			// Setting true from flags 1 must give 1 | bit; clearing from all ones must clear only
			// that bit. For example, bit 16 gives 17, then ~16.
			var setters = new (int Bit, Action<bool> Set)[]
			{
				(2, state => Module1.HasClip(effect, state)),
				(4, state => Module1.HasVu(effect, state)),
				(8, state => Module1.CanMono(effect, state)),
				(16, state => Module1.CanProcessReplacing(effect, state)),
				(32, state => Module1.ProgramsAreChunks(effect, state)),
				(256, state => Module1.IsSynth(effectX, state)),
				(512, state => Module1.NoTail(effectX, state)),
				(1024, state => Module1.WantAsyncOperation(effectX, state)),
				(2048, state => Module1.HasExternalBuffer(effectX, state)),
			};
			foreach (var setter in setters)
			{
				setter.Set(true);
				Assert.Equal(1 | setter.Bit, host.Effect->flags);
				host.Effect->flags = -1;
				setter.Set(false);
				Assert.Equal(~setter.Bit, host.Effect->flags);
				host.Effect->flags = 1;
			}
			// The category reads as unknown until IsSynth sets bit 256.
			Assert.Equal(VstPlugCategory.kPlugCategUnknown, Module1.GetPlugCategory(effectX));
			Module1.IsSynth(effectX, true);
			Assert.Equal(VstPlugCategory.kPlugCategSynth, Module1.GetPlugCategory(effectX));
			Module1.SetRealtimeQualities(effect, 3);
			Module1.SetOfflineQualities(effect, 4);
			Assert.Equal(3, host.Effect->realQualities);
			Assert.Equal(4, host.Effect->offQualities);
		}
	}

	[Fact]
	public void SetDrawModeAppliesOnlyAChange()
	{
		// SetDrawMode writes through pSystemContext into this int. Repeating the current mode
		// writes nothing, which shows because the reset int stays 0.
		int deviceContext = 0;
		CDrawContext context = default(CDrawContext);
		context.pSystemContext = (HDC__*)&deviceContext;
		Module1.SetDrawMode(&context, CDrawMode.kXorMode);
		Assert.Equal(10, deviceContext);
		Module1.SetDrawMode(&context, CDrawMode.kOrMode);
		Assert.Equal(15, deviceContext);
		deviceContext = 0;
		Module1.SetDrawMode(&context, CDrawMode.kOrMode);
		Assert.Equal(0, deviceContext);
		Module1.SetDrawMode(&context, CDrawMode.kCopyMode);
		Assert.Equal(13, deviceContext);
	}

	[Fact]
	public void DrawingHelpersAsWritten()
	{
		// Remember raises the count from 0 to 1.
		CReferenceCounter counter = default(CReferenceCounter);
		Module1.Remember(&counter);
		Assert.Equal(1, counter._refCount);
		// Eight ints form two CRects: the last four hold 7 to 10, and Assign copies them into the
		// first, so rects[3] becomes 10.
		int* rects = stackalloc int[8];
		for (int i = 0; i < 4; i++)
		{
			rects[i + 4] = i + 7;
		}
		CRect.Assign((CRect*)rects, (CRect*)(rects + 4));
		Assert.Equal(10, rects[3]);
		// The title sits 36 bytes into the editor; ClearViewTitle zeroes only its first byte, so
		// 'x' survives.
		byte* editor = stackalloc byte[40];
		editor[36] = (byte)'T';
		editor[37] = (byte)'x';
		Module1.ClearViewTitle((EditorBase*)editor);
		Assert.Equal(0, editor[36]);
		Assert.Equal((byte)'x', editor[37]);
		Assert.Equal(0, Module1.ControlModifierClicked(null, null, null, 1));
		// The 25 to 1000 tick window around the requested 30 allows for timer granularity and a
		// slow machine.
		uint before = Module1.GetTicks(null);
		Module1.Wait(null, 30);
		Assert.InRange(Module1.GetTicks(null) - before, 25u, 1000u);
	}

	[Fact]
	public void CopyStringTruncatesAndTerminates()
	{
		// A limit of 5 leaves room for four characters and the NUL; the 0x7F marker in buffer[5]
		// shows nothing past the limit is written.
		byte* buffer = stackalloc byte[8];
		buffer[5] = 0x7F;
		Module1.CopyString(null, "Reverberation", (sbyte*)buffer, 5);
		Assert.Equal("Reve", new string((sbyte*)buffer));
		Assert.Equal(0x7F, buffer[5]);
	}

	[Fact]
	public void DeviceDescriptionAsWritten()
	{
		DeviceMessageHeader header = Module1.GetMessageHeader(null);
		Assert.Equal(ManufacturerID.Lexicon, header.ManufacturerID);
		// These header values reappear as the first bytes of each preset dump.
		Assert.Equal((FamilyID)26, header.FamilyID);
		Assert.Equal((ProductID)5, header.ProductID);
		Assert.True(Module1.IsDeviceRequired(null));
		Assert.Equal(11, Module1.GetPresetBankCount());
		// The pane type is created by reflection and must hold exactly one Label.
		using (Control pane = (Control)Activator.CreateInstance(Module1.GetWarningPaneType(null)))
		{
			Assert.IsType<Label>(Assert.Single(pane.Controls));
		}
	}

	[Fact]
	public void PresetDumpIsSentOnceAndOnlyWhenOpen()
	{
		Guid guid = Guid.NewGuid();
		XDevice unit = new XDevice(new PhysicalDeviceInfo("Stage", guid), null);
		using (Mx300PluginEditorModel model = new Mx300PluginEditorModel(new Mx300Device(unit, Module1.GetMessageHeader(null))))
		{
			lock (HardwareUnit.Received)
			{
				HardwareUnit.Received.Clear();
				// A commit before BeginPresetDump sends nothing, and the second commit after it
				// sends nothing, so exactly one message arrives: the header bytes followed by the
				// ASCII name.
				model.CommitPresetDumpDeferred();
				model.BeginPresetDump("Hall");
				model.CommitPresetDumpDeferred();
				model.CommitPresetDumpDeferred();
				Assert.Equal(guid, Assert.Single(HardwareUnit.Received).Key);
				Assert.Equal("\u0006\u001a\u0005Hall", Encoding.ASCII.GetString(HardwareUnit.Received[0].Value));
			}
		}
	}
}
