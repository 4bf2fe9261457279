/*
 * Accepts any text up to the maximum length in UTF-16 chars; with a maximum of 8, nine chars give
 * null.
 */
using System;

namespace Obtanix.Sid.Descriptors
{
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
}
