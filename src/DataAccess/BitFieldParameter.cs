/*
 * Presents one bit of a numeric base parameter as a boolean. Reading parses the base's text as a
 * long and tests the bit. Writing computes a new base number with that bit set or cleared, then
 * writes it to the base with the same priority and lock. Because Source is the base, ValueUpdated
 * follows the base's updates.
 */
using System;
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// One bit of a numeric base parameter, as a boolean. Writing it writes the base.
    /// </summary>
    [Serializable]
    public class BitFieldParameter : BasicParameterBase
    {
        private readonly INumericParameter _baseParameter;

        public BitFieldParameter(ParameterDescriptor descriptor, INumericParameter baseParameter)
            : base(descriptor)
        {
            // The base must be present, or construction throws through Required.
            _baseParameter = Required(baseParameter, descriptor.Name);
        }

        private long Mask
        {
            // The descriptor's data type gives the bit position; bit 3 gives mask 8.
            get { return 1L << ((IBitFieldDataTypeDescriptor)Descriptor.DataTypeDescriptor).Bit; }
        }

        private long BaseNumber
        {
            // The base's text is parsed as a long with the invariant culture.
            get { return long.Parse(_baseParameter.TextValue.AsString(), CultureInfo.InvariantCulture); }
        }

        public override TextValue TextValue
        {
            // Gives null while the base has no value; otherwise gives "True" or "False". For
            // example, base 13 (1101) with mask 4 gives 13 & 4 = 4, which is "True".
            get { return _baseParameter.IsValued ? new TextValue(((BaseNumber & Mask) != 0).ToString()) : null; }
        }

        public override bool IsDerived { get { return true; } }
        protected override IParameter Source { get { return _baseParameter; } }

        private TextValue NewBaseValue(TextValue value)
        {
            // The value is checked before the base is touched, so a bad value throws instead of
            // writing.
            if (!IsValidValue(value))
            {
                throw new ArgumentException("Value could not be parsed by descriptor.");
            }
            // Other bits keep their current values: base 13 with mask 2 becomes 15 for true, and
            // with mask 4 becomes 9 for false.
            long number = value.AsBoolean() ? BaseNumber | Mask : BaseNumber & ~Mask;
            return new TextValue(number.ToString(CultureInfo.InvariantCulture));
        }

        public override void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            _baseParameter.WriteValue(NewBaseValue(value), writeFinished, priority, writeLock);
        }

        public override void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            _baseParameter.WriteValue2(NewBaseValue(value), writeFinished, priority, writeLock);
        }
    }
}
