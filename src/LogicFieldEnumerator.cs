using Obtanix.DataAccess;

namespace Obtanix.Settings
{
	// A helper enumeration mirroring up the underlying _controller enumeration,
	// since we don't seem to have access to that enum in this file.
	public enum LogicFieldEnumerator : uint
	{
		/// <summary>
		/// Values are implicit, starting at zero in declaration order, so reordering members
		/// changes the numbers they map to.
		/// </summary>
		DelayOn,
		DelayOff,
		UnaryOperator1,
		BinaryOperator1,
		UnaryOperator2,
		BinaryOperator2,
		UnaryOperator3,
		InputSelector1,
		InputSelector2,
		InputSelector3
	}
}
