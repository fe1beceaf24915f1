namespace Valvavel.Comm
{
	/// <summary>
	/// MIDI manufacturer IDs.
	/// </summary>
	public enum ManufacturerID : byte
	{
		Lexicon = 0x06
	}
}
