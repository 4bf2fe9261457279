/*
 * The shared shape of an array type: its size, its element type and its device conversion.
 */
namespace Obtanix.Sid.Descriptors
{
    public interface IArrayDescriptor : IDataTypeDescriptor
    {
        int Size { get; }
        IDataTypeDescriptor DataTypeDescriptor { get; }
        TextValue UserToDevice(TextValue userValue);
    }
}
