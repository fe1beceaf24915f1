/*
 * Managed implementations of native plugin-object methods, each taking a pointer to a struct that
 * mirrors a native layout declared at the end of this file. Most entries are defaults that return
 * zero, false or null, or store a value into AudioEffect and its embedded AEffect; the flag
 * setters toggle one bit each. EffectBase and MX300Effect reach managed objects through GCHandle
 * IntPtrs (editor model, dump timer, strings), so those handles must be allocated before any
 * reader runs. PollDeviceState keeps calling wo until a hardware unit is bound. wo stores a new
 * editor model in the existing handle, and parameter events then reach the host through
 * CallAudioMaster.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Valvavel.Device;
using Valvavel.Device.Mx;
using Valvavel.Comm;
using Valvavel.Editors.Plugin;
using Valvavel.Editors.Plugin.Mx;
using VSTGUI;

unsafe partial class Module1
{
    /// <summary>
    /// Bits of AEffect.flags. Each setter below ORs its bit in on true and clears only that bit on
    /// false. For example, flags 5 (editor plus VU) after CanMono(true) becomes 13.
    /// </summary>
    private const int HasEditorFlag = 1;
    private const int HasClipFlag = 2;
    private const int HasVuFlag = 4;
    private const int CanMonoFlag = 8;
    private const int CanReplacingFlag = 16;
    private const int ProgramChunksFlag = 32;
    /// <summary>
    /// GetPlugCategory(AudioEffectX*) reads this bit back to choose between the synth and unknown
    /// categories.
    /// </summary>
    private const int IsSynthFlag = 256;
    private const int NoSoundInStopFlag = 512;
    private const int ExtIsAsyncFlag = 1024;
    private const int ExtHasBufferFlag = 2048;

    /// <summary>
    /// Byte stride of one program record in MX300Effect.programs. GetCurrentProgramName reads the
    /// name at programIndex * 136, so index 3 starts at byte 408.
    /// </summary>
    private const int ProgramRecordSize = 136;

    /// <summary>
    /// EffectBase.deviceState while a device is required and none is bound, and once one is.
    /// </summary>
    private const int DeviceMissingState = 5;
    /// <summary>
    /// wo writes this once a unit is bound, and from then on PollDeviceState stops calling wo.
    /// </summary>
    private const int DeviceBoundState = 1;

    /// <summary>
    /// Opcodes for the host callback in CallAudioMaster: ReceivePluginParamEvent sends the automate
    /// opcode, and yh sends the idle opcode.
    /// </summary>
    private const int AudioMasterAutomate = 0;
    private const int AudioMasterIdle = 3;

    /// <summary>
    /// The knob mode last set through SetKnobMode.
    /// </summary>
    internal static int qj;

    [DllImport("msvcrt.dll", EntryPoint = "??2@YAPAXI@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void* @new(uint size);

    [DllImport("msvcrt.dll", EntryPoint = "??3@YAXPAX@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void @delete(void* pointer);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern int strncpy_s(sbyte* destination, uint destinationSize, sbyte* source, uint count);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern sbyte* strncpy(sbyte* destination, sbyte* source, uint count);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern sbyte* strncat(sbyte* destination, sbyte* source, uint count);

    /// <summary>
    /// Backs Wait. GetTickCount below backs GetTicks.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern void Sleep(uint milliseconds);

    [DllImport("ole32.dll", SetLastError = true)]
    public static extern void OleUninitialize();

    [DllImport("user32.dll", SetLastError = true)]
    public static extern int PeekMessageA(tagMSG* message, HWND__* window, uint filterMin, uint filterMax, uint removeMessage);

    [DllImport("ole32.dll", SetLastError = true)]
    public static extern int OleInitialize(void* reserved);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern uint GetTickCount();

    [DllImport("user32.dll", SetLastError = true)]
    public static extern int DispatchMessageA(tagMSG* message);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern int GetWindowRect(HWND__* window, tagRECT* rect);

    [DllImport("gdi32.dll", SetLastError = true)]
    public static extern uint SetTextColor(HDC__* hdc, uint color);

    [DllImport("gdi32.dll", SetLastError = true)]
    public static extern HFONT__* CreateFontIndirectA(tagLOGFONTA* font);

    [DllImport("gdi32.dll", SetLastError = true)]
    public static extern void* GetCurrentObject(HDC__* hdc, uint objectType);

    [DllImport("gdi32.dll", SetLastError = true)]
    public static extern uint SetBkColor(HDC__* hdc, uint color);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern uint GetLastError();

    [DllImport("gdi32.dll", SetLastError = true)]
    public static extern int SetBkMode(HDC__* hdc, int mode);

    [DllImport("gdi32.dll", SetLastError = true)]
    public static extern int DeleteObject(void* gdiObject);

    [DllImport("gdi32.dll", SetLastError = true)]
    public static extern void* SelectObject(HDC__* hdc, void* gdiObject);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern HDC__* GetDC(HWND__* window);

    [DllImport("gdi32.dll", SetLastError = true)]
    public static extern HPEN__* CreatePenIndirect(tagLOGPEN* pen);

    [DllImport("gdi32.dll", SetLastError = true)]
    public static extern HBRUSH__* CreateBrushIndirect(tagLOGBRUSH* brush);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern int ReleaseDC(HWND__* window, HDC__* hdc);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern int GetCursorPos(tagPOINT* point);

    /// <summary>
    /// Called by SetDrawMode only when the cached draw mode actually changes.
    /// </summary>
    [DllImport("gdi32.dll", SetLastError = true)]
    public static extern int SetROP2(HDC__* hdc, int mode);

    /// <summary>
    /// Open, Close and Suspend have no effect on the object.
    /// </summary>
    internal static void Open(AudioEffect* e)
    {
    }

    internal static void Close(AudioEffect* e)
    {
    }

    internal static void Suspend(AudioEffect* e)
    {
    }

    /// <summary>
    /// Only stores the rate for GetSampleRate; SetBlockSizeAndSampleRate writes the same field.
    /// </summary>
    internal static void SetSampleRate(AudioEffect* e, float sampleRate)
    {
        e->sampleRate = sampleRate;
    }

    internal static void SetBlockSize(AudioEffect* e, int blockSize)
    {
        e->blockSize = blockSize;
    }

    internal static int GetProgram(AudioEffect* e)
    {
        return e->programIndex;
    }

    /// <summary>
    /// Reports a chunk of 0 bytes and never writes *data.
    /// </summary>
    internal static int GetChunk(AudioEffect* e, void** data, bool isPreset)
    {
        return 0;
    }

    internal static int SetChunk(AudioEffect* e, void* data, int byteSize, bool isPreset)
    {
        return 0;
    }

    /// <summary>
    /// Writes into the embedded AEffect, the descriptor whose address GetAeffect hands out, so the
    /// host sees the change there.
    /// </summary>
    internal static void SetUniqueId(AudioEffect* e, int iD)
    {
        e->cEffect.uniqueId = iD;
    }

    internal static void SetNumInputs(AudioEffect* e, int inputs)
    {
        e->cEffect.inputCount = inputs;
    }

    internal static void SetNumOutputs(AudioEffect* e, int outputs)
    {
        e->cEffect.outputCount = outputs;
    }

    internal static AEffEditor* GetEditor(AudioEffect* e)
    {
        return e->editor;
    }

    /// <summary>
    /// Returns the address of the AEffect embedded inside the AudioEffect, not a copy. The pointer
    /// is valid exactly as long as the AudioEffect is.
    /// </summary>
    internal static AEffect* GetAeffect(AudioEffect* e)
    {
        return &e->cEffect;
    }

    internal static float GetSampleRate(AudioEffect* e)
    {
        return e->sampleRate;
    }

    internal static int GetBlockSize(AudioEffect* e)
    {
        return e->blockSize;
    }

    /// <summary>
    /// Writes nothing to the output buffers.
    /// </summary>
    internal static void Process(AudioEffect* e, float** inputs, float** outputs, int sampleFrames)
    {
    }

    internal static float GetVu(AudioEffect* e)
    {
        return 0f;
    }

    internal static bool String2Parameter(AudioEffectX* e, int index, sbyte* text)
    {
        return false;
    }

    internal static bool GetParameterProperties(AudioEffectX* e, int index, VstParameterProperties* p)
    {
        return false;
    }

    internal static int BeginLoadBank(AudioEffectX* e, VstPatchChunkInfo* ptr)
    {
        return 0;
    }

    internal static int BeginLoadProgram(AudioEffectX* e, VstPatchChunkInfo* ptr)
    {
        return 0;
    }

    internal static bool GetInputProperties(AudioEffectX* e, int index, VstPinProperties* properties)
    {
        return false;
    }

    internal static bool GetOutputProperties(AudioEffectX* e, int index, VstPinProperties* properties)
    {
        return false;
    }

    internal static bool SetSpeakerArrangement(AudioEffectX* e, VstSpeakerArrangement* pluginInput, VstSpeakerArrangement* pluginOutput)
    {
        return false;
    }

    /// <summary>
    /// Both outputs are nulled first so the caller never receives stale pointers alongside the
    /// false result.
    /// </summary>
    internal static bool GetSpeakerArrangement(AudioEffectX* e, VstSpeakerArrangement** pluginInput, VstSpeakerArrangement** pluginOutput)
    {
        *pluginInput = null;
        *pluginOutput = null;
        return false;
    }

    internal static bool SetBypass(AudioEffectX* e, bool onOff)
    {
        return false;
    }

    internal static bool SetPanLaw(AudioEffectX* e, int type, float val)
    {
        return false;
    }

    internal static int ProcessEvents(AudioEffectX* e, VstEvents* events)
    {
        return 0;
    }

    internal static int GetGetTailSize(AudioEffectX* e)
    {
        return 0;
    }

    internal static int ReportCurrentPosition(AudioEffectX* e)
    {
        return 0;
    }

    internal static bool ProcessVariableIo(AudioEffectX* e, VstVariableIo* varIo)
    {
        return false;
    }

    /// <summary>
    /// Echoes the requested count back unchanged.
    /// </summary>
    internal static int SetTotalSampleToProcess(AudioEffectX* e, int value)
    {
        return value;
    }

    internal static int FxIdle(AudioEffectX* e)
    {
        return 0;
    }

    internal static int VendorSpecific(AudioEffectX* e, int lArg, int lArg2, void* ptrArg, float floatArg)
    {
        return 0;
    }

    internal static int CanDo(AudioEffectX* e, sbyte* text)
    {
        return 0;
    }

    internal static int GetVstVersion(AudioEffectX* e)
    {
        return 2300;
    }

    internal static int GetMidiProgramName(AudioEffectX* e, int channel, MidiProgramName* midiProgramName)
    {
        return 0;
    }

    /// <summary>
    /// Returns -1, unlike the neighbouring MIDI queries that return 0.
    /// </summary>
    internal static int GetCurrentMidiProgram(AudioEffectX* e, int channel, MidiProgramName* currentProgram)
    {
        return -1;
    }

    internal static int GetMidiProgramCategory(AudioEffectX* e, int channel, MidiProgramCategory* category)
    {
        return 0;
    }

    internal static bool HasMidiProgramsChanged(AudioEffectX* e, int channel)
    {
        return false;
    }

    internal static bool GetMidiKeyName(AudioEffectX* e, int channel, MidiKeyName* keyName)
    {
        return false;
    }

    internal static int GetNextShellPlugin(AudioEffectX* e, sbyte* name)
    {
        return 0;
    }

    internal static bool OfflineNotify(AudioEffectX* e, VstAudioFile* ptr, int numAudioFiles, bool start)
    {
        return false;
    }

    internal static bool OfflinePrepare(AudioEffectX* e, VstOfflineTask* offline, int count)
    {
        return false;
    }

    internal static bool OfflineRun(AudioEffectX* e, VstOfflineTask* offline, int count)
    {
        return false;
    }

    internal static int StartProcess(AudioEffectX* e)
    {
        return 0;
    }

    internal static int StopProcess(AudioEffectX* e)
    {
        return 0;
    }

    internal static int GetNumCategories(AudioEffectX* e)
    {
        return 1;
    }

    internal static bool CopyProgram(AudioEffectX* e, int destination)
    {
        return false;
    }

    internal static void InputConnected(AudioEffectX* e, int index, bool state)
    {
    }

    internal static void OutputConnected(AudioEffectX* e, int index, bool state)
    {
    }

    internal static int GetVendorVersion(AudioEffectX* e)
    {
        return 0;
    }

    internal static float* ReportDestinationBuffer(AudioEffectX* e)
    {
        return null;
    }

    /// <summary>
    /// Writes the same two fields that SetBlockSize and SetSampleRate write, reaching them through
    /// the embedded AudioEffect.
    /// </summary>
    internal static void SetBlockSizeAndSampleRate(AudioEffectX* e, int _blockSize, float _sampleRate)
    {
        e->effect.blockSize = _blockSize;
        e->effect.sampleRate = _sampleRate;
    }

    internal static bool GetErrorText(AudioEffectX* e, sbyte* text)
    {
        return false;
    }

    internal static void* GetIcon(AudioEffectX* e)
    {
        return null;
    }

    internal static bool SetViewPosition(AudioEffectX* e, int x, int y)
    {
        return false;
    }

    internal static int GetNumMidiInputChannels(AudioEffectX* e)
    {
        return 0;
    }

    internal static bool KeysRequired(AudioEffectX* e)
    {
        return false;
    }

    /// <summary>
    /// The overload is chosen by the static pointer type: an EffectBase* gets 1000 here, while an
    /// AudioEffectX* gets 0 from the version above.
    /// </summary>
    internal static int GetVendorVersion(EffectBase* e)
    {
        return 1000;
    }

    internal static VstPlugCategory GetPlugCategory(EffectBase* e)
    {
        return VstPlugCategory.kPlugCategEffect;
    }

    /// <summary>
    /// Decodes the four floats in guidParameters back into a Guid through wl.
    /// </summary>
    internal static Guid GetDeviceGuid(EffectBase* e)
    {
        return wl(e, e->guidParameters);
    }

    /// <summary>
    /// The inverse of GetGuidParameter: the four floats' 16 bytes back into the GUID.
    /// </summary>
    internal static Guid wl(EffectBase* e, float* guidParameters)
    {
        // The 16 bytes are copied raw rather than converted float by float, so every bit pattern
        // written by GetGuidParameter comes back exactly, NaN patterns included.
        byte[] bytes = new byte[16];
        Marshal.Copy((IntPtr)guidParameters, bytes, 0, bytes.Length);
        return new Guid(bytes);
    }

    internal static Type GetWarningPaneType(MX300Effect* e)
    {
        return typeof(Mx300PluginWarningPane);
    }

    internal static string GetCurrentProgramName(MX300Effect* e)
    {
        // Reads a null-terminated string from the start of the current program's record, at
        // programs plus programIndex * ProgramRecordSize.
        return new string((sbyte*)(e->programs + e->effectBase.effectX.effect.programIndex * ProgramRecordSize));
    }

    internal static bool IsDeviceRequired(MX300Effect* e)
    {
        return true;
    }

    internal static int GetPresetBankCount()
    {
        return 11;
    }

    /// <summary>
    /// A new header is built on every call. wo passes it to the Mx300Device it creates.
    /// </summary>
    internal static DeviceMessageHeader GetMessageHeader(MX300Effect* e)
    {
        return new DeviceMessageHeader(ManufacturerID.Lexicon, (FamilyID)26, (ProductID)5);
    }

    internal static bool CanParameterBeAutomated(MX300Effect* e, int index)
    {
        return true;
    }

    /// <summary>
    /// Casts the device to Mx300Device, so any other XDevice raises InvalidCastException. wo always
    /// passes an Mx300Device.
    /// </summary>
    internal static PluginEditorModel CreateEditorModel(MX300Effect* e, XDevice device)
    {
        return new Mx300PluginEditorModel((Mx300Device)device);
    }

    /// <summary>
    /// Writing a zero to the first byte leaves an empty C string.
    /// </summary>
    internal static void GetParameterName(AudioEffect* e, int index, sbyte* text)
    {
        *text = 0;
    }

    internal static bool CanParameterBeAutomated(AudioEffectX* e, int index)
    {
        return true;
    }

    internal static void MasterIdle(AudioEffectX* e)
    {
        // Passes the embedded AudioEffect to yh, which sends the idle opcode to the host.
        yh(&e->effect);
    }

    internal static void yh(AudioEffect* e)
    {
        CallAudioMaster(e, AudioMasterIdle, 0, 0f);
    }

    private static void CallAudioMaster(AudioEffect* e, int opcode, int index, float opt)
    {
        // With no host callback stored, the call is skipped silently.
        if (e->audioMaster != null)
        {
            // audioMaster is stored untyped and cast to a cdecl function pointer with the host
            // callback shape: effect, opcode, index, an integer value (always zero here), a
            // pointer (always null) and a float. The host's return value is discarded.
            var audioMaster = (delegate* unmanaged[Cdecl]<AEffect*, int, int, IntPtr, void*, float, IntPtr>)e->audioMaster;
            audioMaster(&e->cEffect, opcode, index, IntPtr.Zero, null, opt);
        }
    }

    internal static float GetGuidParameter(EffectBase* e, int offset)
    {
        // offset selects one 4-byte quarter of the GUID; offset << 2 gives its byte position, so
        // offset 2 reads bytes 8 to 11. The assert runs only in debug builds and does not reject
        // negative values.
        Debug.Assert(offset < 4);
        // Reads through the bound editor model. While the handle's Target is null, the cast yields
        // null and the member access throws NullReferenceException.
        GCHandle modelHandle = GCHandle.FromIntPtr(e->editorModel);
        Guid deviceGuid = ((PluginEditorModel)modelHandle.Target).VirtualDevice.ParentDevice.Info.Guid;
        return BitConverter.ToSingle(deviceGuid.ToByteArray(), offset << 2);
    }

    internal static bool BeginSetProgram(EffectBase* e)
    {
        // The dump timer is disabled first, so no earlier pending OnPresetDumpTimer callback fires
        // after the new dump starts, unless one is already running.
        GCHandle timerHandle = GCHandle.FromIntPtr(e->dumpTimer);
        ((System.Threading.Timer)timerHandle.Target).Change(System.Threading.Timeout.Infinite, 0);
        GCHandle modelHandle = GCHandle.FromIntPtr(e->editorModel);
        // Before wo binds a model, no dump starts, but the method still reports true.
        if (modelHandle.Target != null)
        {
            ((PluginEditorModel)modelHandle.Target).BeginPresetDump(null);
        }
        return true;
    }

    internal static void OnPresetDumpTimer(EffectBase* e, object state)
    {
        // The timer is disabled on every fire, so each arming produces at most one commit.
        GCHandle timerHandle = GCHandle.FromIntPtr(e->dumpTimer);
        ((System.Threading.Timer)timerHandle.Target).Change(System.Threading.Timeout.Infinite, 0);
        GCHandle modelHandle = GCHandle.FromIntPtr(e->editorModel);
        PluginEditorModel model = (PluginEditorModel)modelHandle.Target;
        // While no model is bound, the callback commits nothing.
        if (model != null)
        {
            model.CommitPresetDumpDeferred();
        }
    }

    internal static void ReceivePluginParamEvent(EffectBase* e, object sender, PluginParamEventArgs args)
    {
        // Sends a parameter change to the host with the automate opcode, passing the event's index
        // and its value as the float argument.
        CallAudioMaster(&e->effectX.effect, AudioMasterAutomate, args.Index, args.Value);
    }

    internal static bool GetEffectName(EffectBase* e, sbyte* name)
    {
        // The handle holds a managed string, which is copied into the caller's buffer with a
        // 32-byte destination size; the vendor and product strings below use 64.
        GCHandle handle = GCHandle.FromIntPtr(e->effectName);
        CopyString(e, (string)handle.Target, name, 32);
        return true;
    }

    internal static bool GetProductString(EffectBase* e, sbyte* text)
    {
        GCHandle handle = GCHandle.FromIntPtr(e->productString);
        CopyString(e, (string)handle.Target, text, 64);
        return true;
    }

    internal static bool GetVendorString(EffectBase* e, sbyte* text)
    {
        GCHandle handle = GCHandle.FromIntPtr(e->vendorString);
        CopyString(e, (string)handle.Target, text, 64);
        return true;
    }

    internal static void CopyString(EffectBase* e, string source, sbyte* pDest, int maxLength)
    {
        // Converts the string into a temporary buffer in the system ANSI code page. Characters
        // that code page cannot represent are not kept as given.
        IntPtr ansiSource = Marshal.StringToHGlobalAnsi(source);
        strncpy_s(pDest, (uint)maxLength, (sbyte*)ansiSource.ToPointer(), uint.MaxValue);
        // The temporary buffer is freed right after the copy, so only pDest keeps the text.
        Marshal.FreeHGlobal(ansiSource);
    }

    internal static void PollDeviceState(EffectBase* e)
    {
        // Binding is attempted only in the missing state. Any other state, including
        // DeviceBoundState after a successful bind, makes this call do nothing, so the dialog is
        // not shown again.
        if (e->deviceState == DeviceMissingState)
        {
            wo(e);
        }
    }

    /// <summary>
    /// Binds a unit: the one whose GUID the host restored, else the only one, else the one picked
    /// in the selection dialog. With none attached, or the dialog cancelled, the state stays as it
    /// is and the next poll asks again.
    /// </summary>
    internal static void wo(EffectBase* e)
    {
        PluginDeviceInfo[] units = HardwareUnit.GetAttachedUnits();
        Guid savedGuid = GetDeviceGuid(e);
        // The GUID saved in guidParameters is matched against each unit's physical GUID. FindIndex
        // gives -1 for no match or an empty array, and the first match wins if several GUIDs
        // match.
        int chosen = Array.FindIndex(units, pair => pair.PhysicalDeviceInfo.Guid == savedGuid);
        // This fallback applies only when the saved GUID matched nothing. For example, with one
        // unit attached and no match, chosen becomes 0 without asking.
        if (chosen < 0 && units.Length == 1)
        {
            chosen = 0;
        }
        else if (chosen < 0 && units.Length > 1)
        {
            // The dialog lists the physical infos in the same order as units, so its SelectedIndex
            // indexes units directly. ShowDialog blocks the calling thread until the dialog
            // closes, and the using block disposes the dialog.
            using (DeviceSelectionDialog dialog = new DeviceSelectionDialog(Array.ConvertAll(units, pair => pair.PhysicalDeviceInfo)))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Only an OK result changes chosen. A cancel leaves -1, which makes the method
                    // return below.
                    chosen = dialog.SelectedIndex;
                }
            }
        }
        if (chosen < 0)
        {
            return;
        }
        // Valid because effectBase sits at offset 0 of MX300Effect, but only when the object
        // behind e really is an MX300Effect.
        MX300Effect* effect = (MX300Effect*)e;
        XDevice unit = new XDevice(units[chosen].PhysicalDeviceInfo, null);
        PluginEditorModel model = CreateEditorModel(effect, new Mx300Device(unit, GetMessageHeader(effect)));
        // The existing handle has its Target replaced instead of a new handle being allocated. The
        // IntPtr stored in the native object therefore stays valid, and GetGuidParameter,
        // BeginSetProgram and OnPresetDumpTimer see the new model.
        GCHandle modelHandle = GCHandle.FromIntPtr(e->editorModel);
        modelHandle.Target = model;
        model.ParamChanged += new ManagedEventProxy(e).EditorModelParamChanged;
        // The state is set last. If any step above throws, the state stays missing and the next
        // poll tries again.
        e->deviceState = DeviceBoundState;
    }

    internal static void UnhandledException(object sender, UnhandledExceptionEventArgs args)
    {
    }

    internal static void Resume(AudioEffect* e)
    {
    }

    internal static void SetParameter(AudioEffect* e, int index, float value)
    {
    }

    internal static float GetParameter(AudioEffect* e, int index)
    {
        return 0f;
    }

    internal static void SetProgram(AudioEffect* e, int program)
    {
        // Only the index is stored. GetCurrentProgramName reads this same field through
        // EffectBase.
        e->programIndex = program;
    }

    internal static void SetProgramName(AudioEffect* e, sbyte* name)
    {
    }

    internal static void GetProgramName(AudioEffect* e, sbyte* name)
    {
        *name = 0;
    }

    internal static void GetParameterLabel(AudioEffect* e, int index, sbyte* label)
    {
        *label = 0;
    }

    internal static void GetParameterDisplay(AudioEffect* e, int index, sbyte* text)
    {
        *text = 0;
    }

    /// <summary>
    /// The pointer and HasEditorFlag are kept in step: a null editor clears the flag.
    /// </summary>
    internal static void SetEditor(AudioEffect* e, AEffEditor* editor)
    {
        e->editor = editor;
        if (editor != null)
        {
            e->cEffect.flags |= HasEditorFlag;
        }
        else
        {
            e->cEffect.flags &= ~HasEditorFlag;
        }
    }

    internal static void HasVu(AudioEffect* e, bool state)
    {
        if (state)
        {
            e->cEffect.flags |= HasVuFlag;
        }
        else
        {
            e->cEffect.flags &= ~HasVuFlag;
        }
    }

    internal static void HasClip(AudioEffect* e, bool state)
    {
        if (state)
        {
            e->cEffect.flags |= HasClipFlag;
        }
        else
        {
            e->cEffect.flags &= ~HasClipFlag;
        }
    }

    internal static void CanMono(AudioEffect* e, bool state)
    {
        if (state)
        {
            e->cEffect.flags |= CanMonoFlag;
        }
        else
        {
            e->cEffect.flags &= ~CanMonoFlag;
        }
    }

    internal static void CanProcessReplacing(AudioEffect* e, bool state)
    {
        if (state)
        {
            e->cEffect.flags |= CanReplacingFlag;
        }
        else
        {
            e->cEffect.flags &= ~CanReplacingFlag;
        }
    }

    internal static void ProgramsAreChunks(AudioEffect* e, bool state)
    {
        if (state)
        {
            e->cEffect.flags |= ProgramChunksFlag;
        }
        else
        {
            e->cEffect.flags &= ~ProgramChunksFlag;
        }
    }

    internal static void SetRealtimeQualities(AudioEffect* e, int qualities)
    {
        e->cEffect.realQualities = qualities;
    }

    internal static void SetOfflineQualities(AudioEffect* e, int qualities)
    {
        e->cEffect.offQualities = qualities;
    }

    internal static void SetInitialDelay(AudioEffect* e, int delay)
    {
        e->cEffect.initialDelay = delay;
    }

    internal static bool GetProgramNameIndexed(AudioEffectX* e, int category, int index, sbyte* text)
    {
        return false;
    }

    internal static bool BeginSetProgram(AudioEffectX* e)
    {
        return false;
    }

    internal static bool EndSetProgram(AudioEffectX* e)
    {
        return false;
    }

    internal static bool GetEffectName(AudioEffectX* e, sbyte* name)
    {
        return false;
    }

    internal static bool GetVendorString(AudioEffectX* e, sbyte* text)
    {
        return false;
    }

    internal static bool GetProductString(AudioEffectX* e, sbyte* text)
    {
        return false;
    }

    internal static int GetNumMidiOutputChannels(AudioEffectX* e)
    {
        return 0;
    }

    internal static VstPlugCategory GetPlugCategory(AudioEffectX* e)
    {
        // Only the synth bit is consulted. An EffectBase* call reaches the overload that always
        // returns the effect category instead.
        return (e->effect.cEffect.flags & IsSynthFlag) != 0 ? VstPlugCategory.kPlugCategSynth : VstPlugCategory.kPlugCategUnknown;
    }

    internal static void WantAsyncOperation(AudioEffectX* e, bool state)
    {
        if (state)
        {
            e->effect.cEffect.flags |= ExtIsAsyncFlag;
        }
        else
        {
            e->effect.cEffect.flags &= ~ExtIsAsyncFlag;
        }
    }

    internal static void HasExternalBuffer(AudioEffectX* e, bool state)
    {
        if (state)
        {
            e->effect.cEffect.flags |= ExtHasBufferFlag;
        }
        else
        {
            e->effect.cEffect.flags &= ~ExtHasBufferFlag;
        }
    }

    internal static void IsSynth(AudioEffectX* e, bool state)
    {
        if (state)
        {
            e->effect.cEffect.flags |= IsSynthFlag;
        }
        else
        {
            e->effect.cEffect.flags &= ~IsSynthFlag;
        }
    }

    internal static void NoTail(AudioEffectX* e, bool state)
    {
        if (state)
        {
            e->effect.cEffect.flags |= NoSoundInStopFlag;
        }
        else
        {
            e->effect.cEffect.flags &= ~NoSoundInStopFlag;
        }
    }

    internal static bool DeallocateArrangement(AudioEffectX* e, VstSpeakerArrangement** arrangement)
    {
        // Only a non-null arrangement is freed. The caller's pointer is then nulled, so a second
        // call does nothing, and true is returned either way.
        if (*arrangement != null)
        {
            @delete(*arrangement);
            *arrangement = null;
        }
        return true;
    }

    internal static AudioEffect* GetEffect(AEffEditor* e)
    {
        return e->effect;
    }

    internal static bool Open(AEffEditor* e, void* ptr)
    {
        // IsOpen reports true from here until Close clears the stored window, even though Open
        // itself returns false.
        e->systemWindow = ptr;
        return false;
    }

    internal static bool IsOpen(AEffEditor* e)
    {
        return e->systemWindow != null;
    }

    internal static int ControlModifierClicked(CControlListener* e, CDrawContext* pContext, CControl* pControl, int button)
    {
        return 0;
    }

    internal static void ValueChanged(EditorBase* e, CDrawContext* context, CControl* control)
    {
    }

    internal static void ClearViewTitle(EditorBase* e)
    {
        // Zeroing the byte at offset 36 leaves the title as an empty C string.
        e->viewTitle = 0;
    }

    /// <summary>
    /// The base editor reports no rectangle. The AEffGUIEditor overload below supplies one.
    /// </summary>
    internal static bool GetRect(AEffEditor* e, ERect** rect)
    {
        *rect = null;
        return false;
    }

    internal static void Close(AEffEditor* e)
    {
        e->systemWindow = null;
    }

    internal static void Idle(AEffEditor* e)
    {
    }

    internal static bool OnKeyDown(AEffEditor* e, VstKeyCode* keyCode)
    {
        return false;
    }

    internal static bool OnKeyUp(AEffEditor* e, VstKeyCode* keyCode)
    {
        return false;
    }

    internal static bool OnWheel(AEffEditor* e, float distance)
    {
        return false;
    }

    /// <summary>
    /// The base editor rejects knob modes. The GUI overload accepts them.
    /// </summary>
    internal static bool SetKnobMode(AEffEditor* e, int val)
    {
        return false;
    }

    internal static void SetParameter(AEffGUIEditor* e, int index, float value)
    {
    }

    internal static bool SetKnobMode(AEffGUIEditor* e, int val)
    {
        // qj is static, so the last mode set by any GUI editor instance is shared by all of them.
        qj = val;
        return true;
    }

    internal static bool GetRect(AEffGUIEditor* e, ERect** rect)
    {
        *rect = &e->rect;
        return true;
    }

    internal static void Wait(AEffGUIEditor* e, uint ms)
    {
        Sleep(ms);
    }

    internal static uint GetTicks(AEffGUIEditor* e)
    {
        return GetTickCount();
    }

    internal static void Remember(CReferenceCounter* e)
    {
        // Adds one reference to the count stored in the native object.
        e->_refCount = e->_refCount + 1;
    }

    internal static void SetDrawMode(CDrawContext* e, CDrawMode mode)
    {
        // Nothing happens when the mode is unchanged, so repeated calls make no GDI call.
        if (e->drawMode != mode)
        {
            e->drawMode = mode;
            int rasterOperation;
            // Or and Xor each map to their own raster operation code. Every other mode falls back
            // to 13.
            if (mode == CDrawMode.kOrMode)
            {
                rasterOperation = 15;
            }
            else if (mode == CDrawMode.kXorMode)
            {
                rasterOperation = 10;
            }
            else
            {
                rasterOperation = 13;
            }
            SetROP2(e->pSystemContext, rasterOperation);
        }
    }
}

/// <summary>
/// Sequential layout mirrors the native object field by field, starting with its vtable pointer, so
/// reordering fields shifts every later read.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
unsafe struct AudioEffect
{
	public void* vptr;

	/// <summary>
	/// Host callback, cast and invoked in CallAudioMaster. Null means no host is attached.
	/// </summary>
	public void* audioMaster;

	public AEffEditor* editor;

	public float sampleRate;

	public int blockSize;

	public int programCount;

	public int paramCount;

	public int programIndex;

	public AEffect cEffect;
}

[StructLayout(LayoutKind.Sequential)]
unsafe struct AEffEditor
{
	public void* __vfptr;

	public AudioEffect* effect;

	public void* systemWindow;
}

[StructLayout(LayoutKind.Sequential)]
struct ERect
{
	public short top;

	public short left;

	public short bottom;

	public short right;
}

/// <summary>
/// Host-facing descriptor. Its pointer fields change size between 32-bit and 64-bit processes, and
/// the fixed 56-byte tail keeps the total size matching.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
unsafe struct AEffect
{
	public int magic;

	public void* dispatcher;

	public void* process;

	public void* setParameter;

	public void* getParameter;

	public int programCount;

	public int paramCount;

	public int inputCount;

	public int outputCount;

	/// <summary>
	/// Holds the bits defined at the top of Module1.
	/// </summary>
	public int flags;

	public void* _ignore1;

	public void* _ignore2;

	public int initialDelay;

	public int realQualities;

	public int offQualities;

	public float ioRatio;

	public void* @object;

	public void* user;

	public int uniqueId;

	public int version;

	public void* processReplacing;

	public void* processDoubleReplacing;

	public fixed sbyte future[56];
}

/// <summary>
/// The base editor comes first at offset 0, so an AEffGUIEditor and its AEffEditor share one
/// address.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
struct AEffGUIEditor
{
	public AEffEditor editor;

	public ERect rect;
}

/// <summary>
/// Wraps only AudioEffect at offset 0, so &amp;e-&gt;effect is the same address as e.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
struct AudioEffectX
{
	public AudioEffect effect;
}

/// <summary>
/// Offsets mirror the native object's layout, with the IntPtr handles 8 bytes apart as a 64-bit
/// process needs. Moving a field breaks every read through this struct.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
unsafe struct EffectBase
{
	[FieldOffset(0)]
	public AudioEffectX effectX;

	/// <summary>
	/// Compared against DeviceMissingState and DeviceBoundState.
	/// </summary>
	[FieldOffset(180)]
	public int deviceState;

	/// <summary>
	/// GCHandle values read back with GCHandle.FromIntPtr. Each must hold an allocated handle
	/// before any method that reads it runs.
	/// </summary>
	[FieldOffset(184)]
	public IntPtr editorModel;

	[FieldOffset(192)]
	public IntPtr vendorString;

	[FieldOffset(200)]
	public IntPtr productString;

	[FieldOffset(208)]
	public IntPtr effectName;

	/// <summary>
	/// Holds a System.Threading.Timer that BeginSetProgram and OnPresetDumpTimer disable.
	/// </summary>
	[FieldOffset(216)]
	public IntPtr dumpTimer;

	/// <summary>
	/// Four floats carrying the 16 GUID bytes, 4 bytes per float, as GetGuidParameter produces them
	/// and wl reads them back.
	/// </summary>
	[FieldOffset(224)]
	public fixed float guidParameters[4];
}

/// <summary>
/// EffectBase sits at offset 0, which is what lets wo cast an EffectBase* to this struct.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
unsafe struct MX300Effect
{
	[FieldOffset(0)]
	public EffectBase effectBase;

	/// <summary>
	/// Start of the program records, each ProgramRecordSize bytes long and beginning with its name.
	/// </summary>
	[FieldOffset(352)]
	public byte* programs;
}

[StructLayout(LayoutKind.Sequential)]
unsafe struct CControlListener
{
	public void* __vfptr;
}

[StructLayout(LayoutKind.Explicit)]
struct EditorBase
{
	/// <summary>
	/// Only the title byte at offset 36 is mapped.
	/// </summary>
	[FieldOffset(36)]
	public sbyte viewTitle;
}

namespace VSTGUI
{
	[StructLayout(LayoutKind.Sequential)]
	unsafe struct CReferenceCounter
	{
		public void* vftable;

		public int _refCount;
	}

	[StructLayout(LayoutKind.Explicit)]
	unsafe struct CDrawContext
	{
		[FieldOffset(0)]
		public void* __vfptr;

		/// <summary>
		/// The GDI device context that SetDrawMode passes to SetROP2.
		/// </summary>
		[FieldOffset(24)]
		public HDC__* pSystemContext;

		/// <summary>
		/// Caches the current mode so that SetDrawMode can skip redundant raster-operation changes.
		/// </summary>
		[FieldOffset(76)]
		public CDrawMode drawMode;
	}
}
