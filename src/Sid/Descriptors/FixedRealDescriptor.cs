/*
 * Accepts invariant-culture decimal text, with exponents allowed, from -32768 up to but not
 * including 32768, so "32767.5" and "-32768" pass while "32768" gives null.
 */
using System;
using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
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
}
