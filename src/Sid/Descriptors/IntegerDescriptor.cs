/*
 * Accepts invariant-culture integer text inside the inclusive bounds given to the constructor.
 * With bounds 0 and 255, "255" parses, but "256", "1.0" and text too large for a long all give
 * null.
 */
using System;
using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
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
}
