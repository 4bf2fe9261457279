using Obtanix.DataAccess;

namespace Obtanix.Settings
{
	/// <summary>
	/// Lets a converter supply the concrete array parameter.
	/// </summary>
	interface IArrayParameterClassConverter
	{
		// returns the class instance for an array of storied types
		ArrayParameter Parameter { get; }
	}
}
