using System;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A limit of a numeric parameter's range.
    /// </summary>
    [Serializable]
    public class RangeLimitDescriptor
    {
        private readonly decimal _value;

        public RangeLimitDescriptor(decimal value)
        {
            _value = value;
        }

        public decimal Value { get { return _value; } }
    }
}
