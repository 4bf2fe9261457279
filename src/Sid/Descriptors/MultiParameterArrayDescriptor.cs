using System;
using System.Linq;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// An array whose elements are separate parameters, one per element descriptor.
    /// </summary>
    [Serializable]
    public class MultiParameterArrayDescriptor : IArrayDescriptor
    {
        private readonly MultiParamArrayElementDescriptor[] _elementDescriptors;

        public MultiParameterArrayDescriptor(params MultiParamArrayElementDescriptor[] elementDescriptors)
        {
            _elementDescriptors = elementDescriptors;
        }

        public int Size { get { return _elementDescriptors.Length; } }

        public System.Collections.Generic.IEnumerable<MultiParamArrayElementDescriptor> ElementDescriptors
        {
            get { return _elementDescriptors; }
        }

        /// <summary>
        /// The first element's data type.
        /// </summary>
        public IDataTypeDescriptor DataTypeDescriptor { get { return _elementDescriptors[0].DataType; } }

        /// <summary>
        /// True when some element's data type can parse the value.
        /// </summary>
        public bool CanParse(TextValue value)
        {
            return _elementDescriptors.Any(element => element.DataType.CanParse(value));
        }

        public TextValue CreateValue(string text)
        {
            return DataTypeDescriptor.CreateValue(text);
        }

        public TextValue UserToDevice(TextValue userValue)
        {
            return ArrayDescriptor.ElementsInDeviceForm(userValue);
        }

        /// <summary>
        /// Each element keeps the whole array's limit.
        /// </summary>
        public RangeLimitDescriptor ElementRangeLimit(RangeLimitDescriptor arrayLimit)
        {
            return arrayLimit;
        }

        public TextValue ElementInitialValue(TextValue arrayInitialValue, int index)
        {
            return arrayInitialValue == null ? null : arrayInitialValue[index];
        }
    }
}
