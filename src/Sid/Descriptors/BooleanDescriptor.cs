/*
 * Accepts "true" or "false", in any letter case, through bool.TryParse, and also "0" and "1"; any
 * other text parses to null.
 */
using System;

namespace Obtanix.Sid.Descriptors
{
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
}
