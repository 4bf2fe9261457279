using System;
using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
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
}
