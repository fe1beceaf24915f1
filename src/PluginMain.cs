/*
 * Builds one effect in zeroed unmanaged memory and exposes it to a VST 2 host: VSTPluginMain fills
 * the embedded AEffect with counts, the magic and four cdecl callbacks, and each callback finds
 * the effect again through AEffect's object field. Dispatcher turns each opcode into a call on a
 * helper, and opcode 1 both closes and frees the effect, so no call may follow it. Managed objects
 * live in the unmanaged block only as GCHandle IntPtrs, made in VSTPluginMain and released in
 * Free. Parameters 0 to 3 carry a GUID, and a program change arms a one-shot timer that leads to a
 * preset dump.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Valvavel.Editors.Plugin;

unsafe partial class Module1
{
    /// <summary>
    /// Written to AEffect.magic; Host prints it as eight hex digits.
    /// </summary>
    private const int VstMagic = 0x56737450;
    private const int UniqueId = 0x50726F67;
    /// <summary>
    /// Four floats of four bytes each make the sixteen bytes of a GUID. This is also the parameter
    /// count the host sees, and indexes from here up go to AudioEffect's own parameter handling.
    /// </summary>
    private const int GuidParameterCount = 4;
    private const int ProgramNameLength = 24;

    /// <summary>
    /// Milliseconds from a program change to the preset dump it leads to.
    /// </summary>
    private const int PresetDumpDelay = 200;

    /// <summary>
    /// Matches the pointer type Host calls the dispatcher through, with AEffect* and void* in the
    /// places where Host uses IntPtr.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr DispatcherProc(AEffect* effect, int opcode, int index, IntPtr value, void* ptr, float opt);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void ProcessProc(AEffect* effect, float** inputs, float** outputs, int sampleFrames);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SetParameterProc(AEffect* effect, int index, float value);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate float GetParameterProc(AEffect* effect, int index);

    // Held here so that the host's pointers to them stay valid for as long as any effect lives.
    private static readonly DispatcherProc DispatcherCallback = Dispatcher;
    private static readonly ProcessProc ProcessCallback = ProcessAudio;
    private static readonly SetParameterProc SetParameterCallback = SetParameter;
    private static readonly GetParameterProc GetParameterCallback = GetParameter;

    /// <summary>
    /// The plug-in's entry: creates one effect that calls the host back through audioMaster and
    /// returns its AEffect.
    /// </summary>
    public static IntPtr VSTPluginMain(IntPtr audioMaster)
    {
        // Every field not set below, in the effect and in its reserved tail, starts at zero; Free
        // releases the block.
        MX300Effect* e = (MX300Effect*)AllocateZeroed(sizeof(MX300Effect));
        // AudioEffect sits inside AudioEffectX, inside EffectBase, inside MX300Effect, so all
        // these pointers point into the one block.
        AudioEffect* effect = &e->effectBase.effectX.effect;
        effect->audioMaster = (void*)audioMaster;
        // Defaults until the host sends opcodes 10 and 11; Host sends 48000 and 512.
        effect->sampleRate = 44100f;
        effect->blockSize = 1024;
        // The same bank count also sizes the programs buffer below, at ProgramRecordSize bytes per
        // preset.
        effect->programCount = GetPresetBankCount();
        effect->paramCount = GuidParameterCount;
        effect->cEffect.magic = VstMagic;
        // Each callback starts from this field to find the effect again.
        effect->cEffect.@object = e;
        // The host reads these counts from the AEffect, not from AudioEffect.
        effect->cEffect.programCount = effect->programCount;
        effect->cEffect.paramCount = effect->paramCount;
        // Taken from the static delegates so the pointers stay valid after this method returns.
        effect->cEffect.dispatcher = (void*)Marshal.GetFunctionPointerForDelegate(DispatcherCallback);
        effect->cEffect.process = (void*)Marshal.GetFunctionPointerForDelegate(ProcessCallback);
        effect->cEffect.setParameter = (void*)Marshal.GetFunctionPointerForDelegate(SetParameterCallback);
        effect->cEffect.getParameter = (void*)Marshal.GetFunctionPointerForDelegate(GetParameterCallback);
        SetUniqueId(effect, UniqueId);
        SetNumInputs(effect, 2);
        SetNumOutputs(effect, 2);
        // Zeroed at EditorBase's size; Free releases it through AudioEffect.editor.
        AEffEditor* editor = (AEffEditor*)AllocateZeroed(sizeof(EditorBase));
        editor->effect = effect;
        SetEditor(effect, editor);
        // In a 64-bit process EffectBase's fields lie inside the AEffect's reserved tail, so they are
        // written only now.
        EffectBase* effectBase = &e->effectBase;
        // A GCHandle keeps each managed object alive while only its IntPtr is stored in unmanaged
        // memory; Free releases each one.
        effectBase->effectName = GCHandle.ToIntPtr(GCHandle.Alloc("Program"));
        effectBase->vendorString = GCHandle.ToIntPtr(GCHandle.Alloc("Program developers"));
        effectBase->productString = GCHandle.ToIntPtr(GCHandle.Alloc("Program device editor"));
        // Target stays null while no unit is bound; GetParameter and Free both allow for that.
        effectBase->editorModel = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        ManagedEventProxy proxy = new ManagedEventProxy(effectBase);
        // Due time and period are both infinite, so the timer stays idle until opcode 2 arms it.
        effectBase->dumpTimer = GCHandle.ToIntPtr(GCHandle.Alloc(new Timer(proxy.ProgramChangedTimerElapsed, null, Timeout.Infinite, Timeout.Infinite)));
        AppDomain.CurrentDomain.UnhandledException += proxy.UnhandledException;
        // The tests see a unit bound, and this state left, only after opcode 19, which calls
        // PollDeviceState.
        effectBase->deviceState = DeviceMissingState;
        e->programs = (byte*)AllocateZeroed(GetPresetBankCount() * ProgramRecordSize);
        // The host gets the AEffect embedded in the effect and passes it back on every call.
        return (IntPtr)GetAeffect(effect);
    }

    /// <summary>
    /// AllocHGlobal leaves the contents of its memory undefined, so each byte is cleared here; it
    /// throws OutOfMemoryException when the block cannot be allocated.
    /// </summary>
    private static void* AllocateZeroed(int size)
    {
        byte* block = (byte*)Marshal.AllocHGlobal(size);
        for (int i = 0; i < size; i++)
        {
            block[i] = 0;
        }
        return block;
    }

    /// <summary>
    /// Frees what VSTPluginMain made for the effect.
    /// </summary>
    private static void Free(MX300Effect* e)
    {
        EffectBase* effectBase = &e->effectBase;
        // The timer and the model are disposed through their targets before the handles that reach
        // them are freed.
        GCHandle timerHandle = GCHandle.FromIntPtr(effectBase->dumpTimer);
        ((Timer)timerHandle.Target).Dispose();
        // Target is null while no unit is bound, hence the ?.; for an Mx300PluginEditorModel this
        // disposes the device, which unsubscribes it from HardwareUnit.
        GCHandle modelHandle = GCHandle.FromIntPtr(effectBase->editorModel);
        ((IDisposable)modelHandle.Target)?.Dispose();
        // Each handle was allocated once in VSTPluginMain; after this the IntPtrs in effectBase no
        // longer lead to live handles.
        foreach (IntPtr handle in new[] { effectBase->effectName, effectBase->vendorString, effectBase->productString, effectBase->editorModel, effectBase->dumpTimer })
        {
            GCHandle.FromIntPtr(handle).Free();
        }
        // The programs and editor blocks are reached through e, so e itself is freed last.
        Marshal.FreeHGlobal((IntPtr)e->programs);
        Marshal.FreeHGlobal((IntPtr)effectBase->effectX.effect.editor);
        Marshal.FreeHGlobal((IntPtr)e);
    }

    /// <summary>
    /// Opcodes with no case, such as 16 to 18, 20 to 22, 77 and any above 79, return zero.
    /// </summary>
    private static IntPtr Dispatcher(AEffect* effect, int opcode, int index, IntPtr value, void* ptr, float opt)
    {
        MX300Effect* e = (MX300Effect*)effect->@object;
        EffectBase* effectBase = &e->effectBase;
        AudioEffectX* effectX = &effectBase->effectX;
        AudioEffect* audioEffect = &effectX->effect;
        AEffEditor* editor = audioEffect->editor;
        // The same ptr, read as a character buffer by the opcodes that pass text.
        sbyte* text = (sbyte*)ptr;
        // A zeroed key code whose address goes to the key handlers of opcodes 59 and 60.
        VstKeyCode keyCode = default(VstKeyCode);
        switch (opcode)
        {
            case 0: // effOpen
                Open(audioEffect);
                return IntPtr.Zero;
            case 1: // effClose
                // Close runs while the effect is still whole; after Free, e and every pointer
                // derived from it are invalid, so nothing is read from them again.
                Close(audioEffect);
                Free(e);
                return IntPtr.Zero;
            case 2: // effSetProgram
                SetProgram(audioEffect, (int)value);
                ((Timer)GCHandle.FromIntPtr(effectBase->dumpTimer).Target).Change(PresetDumpDelay, Timeout.Infinite);
                return IntPtr.Zero;
            case 3: // effGetProgram
                return (IntPtr)GetProgram(audioEffect);
            case 4: // effSetProgramName
                SetProgramName(audioEffect, text);
                return IntPtr.Zero;
            case 5: // effGetProgramName
                CopyString(effectBase, GetCurrentProgramName(e), text, ProgramNameLength);
                return IntPtr.Zero;
            case 6: // effGetParamLabel
                GetParameterLabel(audioEffect, index, text);
                return IntPtr.Zero;
            case 7: // effGetParamDisplay
                GetParameterDisplay(audioEffect, index, text);
                return IntPtr.Zero;
            case 8: // effGetParamName
                GetParameterName(audioEffect, index, text);
                return IntPtr.Zero;
            case 9: // effGetVu
                // GetVu's float is scaled and truncated, so 0.5 becomes 16383.
                return (IntPtr)(int)(GetVu(audioEffect) * 32767f);
            case 10: // effSetSampleRate
                SetSampleRate(audioEffect, opt);
                return IntPtr.Zero;
            case 11: // effSetBlockSize
                SetBlockSize(audioEffect, (int)value);
                return IntPtr.Zero;
            case 12: // effMainsChanged
                // Zero suspends; any other value resumes.
                if (value == IntPtr.Zero)
                {
                    Suspend(audioEffect);
                }
                else
                {
                    Resume(audioEffect);
                }
                return IntPtr.Zero;
            case 13: // effEditGetRect
                // ptr is the host's slot for a rectangle pointer, so it is cast to ERect**.
                return Answer(GetRect((AEffGUIEditor*)editor, (ERect**)ptr));
            case 14: // effEditOpen
                // ptr carries the window handle; Host passes its Form's Handle.
                return Answer(Open(editor, ptr));
            case 15: // effEditClose
                Close(editor);
                return IntPtr.Zero;
            case 19: // effEditIdle
                Idle(editor);
                // Each editor idle also polls the device state, so binding a unit depends on the
                // host idling the editor.
                PollDeviceState(effectBase);
                return IntPtr.Zero;
            case 23: // effGetChunk
                return (IntPtr)GetChunk(audioEffect, (void**)ptr, index != 0);
            case 24: // effSetChunk
                return (IntPtr)SetChunk(audioEffect, ptr, (int)value, index != 0);
            case 25: // effProcessEvents
                return (IntPtr)ProcessEvents(effectX, (VstEvents*)ptr);
            case 26: // effCanBeAutomated
                return Answer(CanParameterBeAutomated(e, index));
            case 27: // effString2Parameter
                return Answer(String2Parameter(effectX, index, text));
            case 28: // effGetNumProgramCategories
                return (IntPtr)GetNumCategories(effectX);
            case 29: // effGetProgramNameIndexed
                return Answer(GetProgramNameIndexed(effectX, (int)value, index, text));
            case 30: // effCopyProgram
                return Answer(CopyProgram(effectX, index));
            case 31: // effConnectInput
                InputConnected(effectX, index, value != IntPtr.Zero);
                return IntPtr.Zero;
            case 32: // effConnectOutput
                OutputConnected(effectX, index, value != IntPtr.Zero);
                return IntPtr.Zero;
            case 33: // effGetInputProperties
                return Answer(GetInputProperties(effectX, index, (VstPinProperties*)ptr));
            case 34: // effGetOutputProperties
                return Answer(GetOutputProperties(effectX, index, (VstPinProperties*)ptr));
            case 35: // effGetPlugCategory
                return (IntPtr)(int)GetPlugCategory(effectBase);
            case 36: // effGetCurrentPosition
                return (IntPtr)ReportCurrentPosition(effectX);
            case 37: // effGetDestinationBuffer
                return (IntPtr)ReportDestinationBuffer(effectX);
            case 38: // effOfflineNotify
                return Answer(OfflineNotify(effectX, (VstAudioFile*)ptr, (int)value, index != 0));
            case 39: // effOfflinePrepare
                return Answer(OfflinePrepare(effectX, (VstOfflineTask*)ptr, (int)value));
            case 40: // effOfflineRun
                return Answer(OfflineRun(effectX, (VstOfflineTask*)ptr, (int)value));
            case 41: // effProcessVarIo
                return Answer(ProcessVariableIo(effectX, (VstVariableIo*)ptr));
            case 42: // effSetSpeakerArrangement
                // Both value and ptr carry pointers on this opcode.
                return Answer(SetSpeakerArrangement(effectX, (VstSpeakerArrangement*)value, (VstSpeakerArrangement*)ptr));
            case 43: // effSetBlockSizeAndSampleRate
                SetBlockSizeAndSampleRate(effectX, (int)value, opt);
                return IntPtr.Zero;
            case 44: // effSetBypass
                return Answer(SetBypass(effectX, value != IntPtr.Zero));
            case 45: // effGetEffectName
                return Answer(GetEffectName(effectBase, text));
            case 46: // effGetErrorText
                return Answer(GetErrorText(effectX, text));
            case 47: // effGetVendorString
                return Answer(GetVendorString(effectBase, text));
            case 48: // effGetProductString
                return Answer(GetProductString(effectBase, text));
            case 49: // effGetVendorVersion
                return (IntPtr)GetVendorVersion(effectBase);
            case 50: // effVendorSpecific
                return (IntPtr)VendorSpecific(effectX, index, (int)value, ptr, opt);
            case 51: // effCanDo
                return (IntPtr)CanDo(effectX, text);
            case 52: // effGetTailSize
                return (IntPtr)GetGetTailSize(effectX);
            case 53: // effIdle
                return (IntPtr)FxIdle(effectX);
            case 54: // effGetIcon
                return (IntPtr)GetIcon(effectX);
            case 55: // effSetViewPosition
                return Answer(SetViewPosition(effectX, index, (int)value));
            case 56: // effGetParameterProperties
                return Answer(GetParameterProperties(effectX, index, (VstParameterProperties*)ptr));
            case 57: // effKeysRequired
                return Answer(KeysRequired(effectX));
            case 58: // effGetVstVersion
                return (IntPtr)GetVstVersion(effectX);
            case 59: // effEditKeyDown
                return Answer(OnKeyDown(editor, &keyCode));
            case 60: // effEditKeyUp
                return Answer(OnKeyUp(editor, &keyCode));
            case 61: // effSetEditKnobMode
                return Answer(SetKnobMode((AEffGUIEditor*)editor, (int)value));
            case 62: // effGetMidiProgramName
                return (IntPtr)GetMidiProgramName(effectX, index, (MidiProgramName*)ptr);
            case 63: // effGetCurrentMidiProgram
                return (IntPtr)GetCurrentMidiProgram(effectX, index, (MidiProgramName*)ptr);
            case 64: // effGetMidiProgramCategory
                return (IntPtr)GetMidiProgramCategory(effectX, index, (MidiProgramCategory*)ptr);
            case 65: // effHasMidiProgramsChanged
                return Answer(HasMidiProgramsChanged(effectX, index));
            case 66: // effGetMidiKeyName
                return Answer(GetMidiKeyName(effectX, index, (MidiKeyName*)ptr));
            case 67: // effBeginSetProgram
                return Answer(BeginSetProgram(effectBase));
            case 68: // effEndSetProgram
                return Answer(EndSetProgram(effectX));
            case 69: // effGetSpeakerArrangement
                return Answer(GetSpeakerArrangement(effectX, (VstSpeakerArrangement**)value, (VstSpeakerArrangement**)ptr));
            case 70: // effShellGetNextPlugin
                return (IntPtr)GetNextShellPlugin(effectX, text);
            case 71: // effStartProcess
                return (IntPtr)StartProcess(effectX);
            case 72: // effStopProcess
                return (IntPtr)StopProcess(effectX);
            case 73: // effSetTotalSampleToProcess
                return (IntPtr)SetTotalSampleToProcess(effectX, (int)value);
            case 74: // effSetPanLaw
                return Answer(SetPanLaw(effectX, (int)value, opt));
            case 75: // effBeginLoadBank
                return (IntPtr)BeginLoadBank(effectX, (VstPatchChunkInfo*)ptr);
            case 76: // effBeginLoadProgram
                return (IntPtr)BeginLoadProgram(effectX, (VstPatchChunkInfo*)ptr);
            case 78: // effGetNumMidiInputChannels
                return (IntPtr)GetNumMidiInputChannels(effectX);
            case 79: // effGetNumMidiOutputChannels
                return (IntPtr)GetNumMidiOutputChannels(effectX);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// The host reads every answer as a pointer-sized integer, so true becomes 1 and false becomes
    /// 0.
    /// </summary>
    private static IntPtr Answer(bool answer)
    {
        return (IntPtr)(answer ? 1 : 0);
    }

    private static void ProcessAudio(AEffect* effect, float** inputs, float** outputs, int sampleFrames)
    {
        Process(&((EffectBase*)effect->@object)->effectX.effect, inputs, outputs, sampleFrames);
    }

    /// <summary>
    /// Parameters 0 to 3 carry the bound unit's GUID, or the one the host restored while none is bound.
    /// </summary>
    private static void SetParameter(AEffect* effect, int index, float value)
    {
        EffectBase* e = (EffectBase*)effect->@object;
        // The uint cast also sends negative indexes to the else branch: -1 becomes 4294967295.
        if ((uint)index < GuidParameterCount)
        {
            e->guidParameters[index] = value;
        }
        else
        {
            // Not recursion: the AudioEffect* argument picks another SetParameter overload.
            SetParameter(&e->effectX.effect, index, value);
        }
    }

    private static float GetParameter(AEffect* effect, int index)
    {
        EffectBase* e = (EffectBase*)effect->@object;
        if ((uint)index >= GuidParameterCount)
        {
            return GetParameter(&e->effectX.effect, index);
        }
        // With a model bound, the value comes from the bound unit's GUID; otherwise it is what the
        // host last set.
        return GCHandle.FromIntPtr(e->editorModel).Target != null ? GetGuidParameter(e, index) : e->guidParameters[index];
    }
}
