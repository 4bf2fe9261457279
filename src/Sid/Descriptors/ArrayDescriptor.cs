using System;
using System.Linq;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// An array of Size elements of one data type.
    /// </summary>
    [Serializable]
    public class ArrayDescriptor : IArrayDescriptor
    {
        private readonly IDataTypeDescriptor _elementType;
        private readonly int _size;

        public ArrayDescriptor(IDataTypeDescriptor elementType, int size)
        {
            _elementType = elementType;
            _size = size;
        }

        public int Size { get { return _size; } }

        public IDataTypeDescriptor DataTypeDescriptor { get { return _elementType; } }

        /// <summary>
        /// Checks one element value.
        /// </summary>
        public bool CanParse(TextValue value)
        {
            return _elementType.CanParse(value);
        }

        public TextValue CreateValue(string text)
        {
            return _elementType.CreateValue(text);
        }

        /// <summary>
        /// The element values in device form: for these types, the same text.
        /// </summary>
        public TextValue UserToDevice(TextValue userValue)
        {
            return ElementsInDeviceForm(userValue);
        }

        internal static TextValue ElementsInDeviceForm(TextValue userValue)
        {
            return new TextValue(userValue.Elements.Select(element => new TextValue(element.AsString())).ToArray());
        }
    }
}
