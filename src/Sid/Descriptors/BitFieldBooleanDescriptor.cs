/*
 * A boolean that parses like BooleanDescriptor and also records a base parameter's name and a bit
 * number; ParameterDescriptor.IsDerived counts any parameter of this type as derived.
 */
using System;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class BitFieldBooleanDescriptor : BooleanDescriptor, IBitFieldDataTypeDescriptor
    {
        private readonly ParameterName _baseParameterName;
        private readonly int _bit;

        public BitFieldBooleanDescriptor(ParameterName baseParameterName, int bit)
        {
            _baseParameterName = baseParameterName;
            _bit = bit;
        }

        public ParameterName BaseParameterName { get { return _baseParameterName; } }
        public int Bit { get { return _bit; } }
    }
}
