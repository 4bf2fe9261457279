/*
 * A single-valued parameter that may be derived from another one. It can check a value against its
 * descriptor, and it writes with a default priority, a chosen priority, or through WriteValue2.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public interface IBasicParameter : IParameter
    {
        ParameterDescriptor Descriptor { get; }
        TextValue TextValue { get; }
        bool IsDerived { get; }
        bool IsValidValue(TextValue value);
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock);
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock);
        void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock);
    }
}
