/*
 * Accepts any text that float.TryParse reads with the invariant culture and Float style, such as
 * "1.5e3"; no range is set here.
 */
using System;
using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class FloatDescriptor : BasicDataTypeDescriptor, INumericDescriptor
    {
        protected override IConvertible Parse(string text)
        {
            float result;
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? (IConvertible)result : null;
        }
    }
}
