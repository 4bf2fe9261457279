using System;
using System.Globalization;
using System.Linq;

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

    public interface IBasicDataTypeDescriptor : IDataTypeDescriptor
    {
        IConvertible ConvertToPrimitive(TextValue value);
    }

    public interface INumericDescriptor : IBasicDataTypeDescriptor
    {
        string Format(TextValue value, string format, IFormatProvider provider);
    }

    /// <summary>
    /// One bit of a numeric base parameter.
    /// </summary>
    public interface IBitFieldDataTypeDescriptor : IDataTypeDescriptor
    {
        ParameterName BaseParameterName { get; }
        int Bit { get; }
    }

    public interface IArrayDescriptor : IDataTypeDescriptor
    {
        int Size { get; }
        IDataTypeDescriptor DataTypeDescriptor { get; }
        TextValue UserToDevice(TextValue userValue);
    }

    /// <summary>
    /// A single value held as text; a subclass says how the text converts to its primitive.
    /// </summary>
    [Serializable]
    public abstract class BasicDataTypeDescriptor : IBasicDataTypeDescriptor
    {
        /// <summary>
        /// The primitive for the text, or null when the text is not a value of this type.
        /// </summary>
        protected abstract IConvertible Parse(string text);

        public bool CanParse(TextValue value)
        {
            return value != null && value.Elements == null && value.AsString() != null && Parse(value.AsString()) != null;
        }

        public TextValue CreateValue(string text)
        {
            return new TextValue(text);
        }

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            IConvertible result = Parse(value.AsString());
            if (result == null)
            {
                throw new FormatException("Invalid value: " + value);
            }
            return result;
        }

        public string Format(TextValue value, string format, IFormatProvider provider)
        {
            return ((IFormattable)ConvertToPrimitive(value)).ToString(format, provider);
        }
    }

    [Serializable]
    public class IntegerDescriptor : BasicDataTypeDescriptor, INumericDescriptor
    {
        private readonly long _minimum;
        private readonly long _maximum;

        public IntegerDescriptor(long minimum, long maximum)
        {
            _minimum = minimum;
            _maximum = maximum;
        }

        protected override IConvertible Parse(string text)
        {
            long result;
            bool parsed = long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            return parsed && result >= _minimum && result <= _maximum ? (IConvertible)result : null;
        }
    }

    [Serializable]
    public class FloatDescriptor : BasicDataTypeDescriptor, INumericDescriptor
    {
        protected override IConvertible Parse(string text)
        {
            float result;
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? (IConvertible)result : null;
        }
    }

    /// <summary>
    /// A 16.16 fixed point number.
    /// </summary>
    [Serializable]
    public class FixedRealDescriptor : BasicDataTypeDescriptor, INumericDescriptor
    {
        protected override IConvertible Parse(string text)
        {
            decimal result;
            bool parsed = decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            return parsed && result >= -32768m && result < 32768m ? (IConvertible)result : null;
        }
    }

    [Serializable]
    public class BooleanDescriptor : BasicDataTypeDescriptor
    {
        protected override IConvertible Parse(string text)
        {
            bool result;
            if (bool.TryParse(text, out result))
            {
                return result;
            }
            return text == "0" || text == "1" ? (IConvertible)(text == "1") : null;
        }
    }

    [Serializable]
    public class BitFieldBooleanDescriptor : BooleanDescriptor, IBitFieldDataTypeDescriptor
    {
        private readonly ParameterName _baseParameterName;
        private readonly int _bit;

        public BitFieldBooleanDescriptor(ParameterName baseParameterName, int bit)
        {
            _baseParameterName = baseParameterName;
            _bit = bit;
        }

        public ParameterName BaseParameterName { get { return _baseParameterName; } }
        public int Bit { get { return _bit; } }
    }

    [Serializable]
    public class StringDescriptor : BasicDataTypeDescriptor
    {
        private readonly int _maximumLength;

        public StringDescriptor(int maximumLength)
        {
            _maximumLength = maximumLength;
        }

        protected override IConvertible Parse(string text)
        {
            return text.Length <= _maximumLength ? text : null;
        }
    }

    /// <summary>
    /// An integer shown by name: the value's text is one of the names.
    /// </summary>
    [Serializable]
    public class EnumeratedIntegerDescriptor : BasicDataTypeDescriptor
    {
        private readonly string[] _names;

        public EnumeratedIntegerDescriptor(params string[] names)
        {
            _names = names;
        }

        protected override IConvertible Parse(string text)
        {
            return _names.Contains(text) ? text : null;
        }
    }

    /// <summary>
    /// A time of day or duration, such as "01:30:00".
    /// </summary>
    [Serializable]
    public class WgTimeDescriptor : BasicDataTypeDescriptor
    {
        protected override IConvertible Parse(string text)
        {
            TimeSpan result;
            return TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out result) ? result.ToString() : null;
        }
    }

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

    /// <summary>
    /// One element of a multi-parameter array: its own communication properties and data type.
    /// </summary>
    [Serializable]
    public class MultiParamArrayElementDescriptor
    {
        private readonly string _communicationProperties;
        private readonly IDataTypeDescriptor _dataType;
        private readonly int _nonVolatileGroupId;

        public MultiParamArrayElementDescriptor(string communicationProperties, IDataTypeDescriptor dataType, int nonVolatileGroupId)
        {
            _communicationProperties = communicationProperties;
            _dataType = dataType;
            _nonVolatileGroupId = nonVolatileGroupId;
        }

        public string CommunicationProperties { get { return _communicationProperties; } }
        public IDataTypeDescriptor DataType { get { return _dataType; } }
        public int NonVolatileGroupId { get { return _nonVolatileGroupId; } }
    }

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
