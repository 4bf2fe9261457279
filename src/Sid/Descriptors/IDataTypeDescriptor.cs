namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// The type of a parameter's value: it parses text and makes values from text.
    /// </summary>
    public interface IDataTypeDescriptor
    {
        bool CanParse(TextValue value);
        TextValue CreateValue(string text);
    }
}
