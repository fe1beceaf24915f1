/*
 * Gives each Win32 handle and VST SDK structure its own pointee type, so the dispatcher's ptr and
 * value arguments can be cast to the structure each opcode names; the enum supplies the answer to
 * effGetPlugCategory.
 */
using System.Runtime.InteropServices;

// Win32 and VST SDK types that the code uses only as pointers; nothing reads their fields.

[StructLayout(LayoutKind.Sequential)]
internal struct HWND__
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct HDC__
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct HFONT__
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct HPEN__
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct HBRUSH__
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct tagMSG
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct tagRECT
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct tagPOINT
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct tagLOGFONTA
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct tagLOGPEN
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct tagLOGBRUSH
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct VstParameterProperties
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct VstPatchChunkInfo
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct VstPinProperties
{
}

/// <summary>
/// Opcode 42 casts both value and ptr to pointers of this type, and opcode 69 casts them to
/// pointers to such pointers.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct VstSpeakerArrangement
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct VstEvents
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct VstVariableIo
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct MidiProgramName
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct MidiProgramCategory
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct MidiKeyName
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct VstAudioFile
{
}

/// <summary>
/// Received by the offline opcodes 39 and 40 together with a count in value.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct VstOfflineTask
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct VstKeyCode
{
}

/// <summary>
/// Cast to int and returned by the dispatcher for opcode 35; Host prints the number as the
/// category.
/// </summary>
internal enum VstPlugCategory
{
	kPlugCategUnknown = 0,
	kPlugCategEffect = 1,
	kPlugCategSynth = 2
}
