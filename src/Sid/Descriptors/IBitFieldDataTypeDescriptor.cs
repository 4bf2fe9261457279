namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// One bit of a numeric base parameter.
    /// </summary>
    public interface IBitFieldDataTypeDescriptor : IDataTypeDescriptor
    {
        ParameterName BaseParameterName { get; }
        int Bit { get; }
    }
}
