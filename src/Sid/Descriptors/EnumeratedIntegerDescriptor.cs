using System;
using System.Linq;

namespace Obtanix.Sid.Descriptors
{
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
}
