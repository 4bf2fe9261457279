/*
 * The store behind an array parameter. Writes replace values from a starting index at a given
 * priority, and the write lock defaults to null.
 */
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public interface IArrayParameterValueCache : IParameterValueCache
    {
        int Size { get; }
        TextValue TextValue { get; }
        bool IsValued { get; }
        void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
        void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
    }
}
