/*
 * A byte enum with no named members; Mx300Device sends it as a message's second byte.
 */
namespace Valvavel.Comm
{
	public enum FamilyID : byte
	{
	}
}
