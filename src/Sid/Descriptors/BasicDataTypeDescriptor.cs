using System;

namespace Obtanix.Sid.Descriptors
{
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
}
