/*
 * A basic type whose primitive can be printed with a format string.
 */
using System;

namespace Obtanix.Sid.Descriptors
{
    public interface INumericDescriptor : IBasicDataTypeDescriptor
    {
        string Format(TextValue value, string format, IFormatProvider provider);
    }
}
