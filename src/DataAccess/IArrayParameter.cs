/*
 * The array counterpart of a basic parameter: a size, the whole array as one TextValue, and writes
 * that start at an element index. WriteValues takes no priority, and WriteValues2 takes one.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public interface IArrayParameter : IParameter
    {
        ParameterDescriptor Descriptor { get; }
        int Size { get; }
        TextValue TextValue { get; }
        void UpdateValue(int priority);
        void WriteValues(uint beginIndex, TextValue[] values, WriteFinishedDelegate writeFinished, object writeLock);
        void WriteValues2(uint beginIndex, TextValue[] values, WriteFinishedDelegate writeFinished, int priority, object writeLock);
    }
}
