namespace Obtanix.DataAccess
{
    /// <summary>
    /// A basic parameter with a numeric value, such as the base of a bit field.
    /// </summary>
    public interface INumericParameter : IBasicParameter
    {
    }
}
