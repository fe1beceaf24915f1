/*
 * A byte enum with no named members; Mx300Device sends it as a message's third byte.
 */
namespace Valvavel.Comm
{
	public enum ProductID : byte
	{
	}
}
