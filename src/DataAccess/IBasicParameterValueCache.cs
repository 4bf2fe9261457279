/*
 * The store behind a basic parameter. It holds the text and valued flag and takes prioritized
 * writes, with the lock defaulting to null.
 */
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public interface IBasicParameterValueCache : IParameterValueCache
    {
        TextValue TextValue { get; }
        bool IsValued { get; }
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
        void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
    }
}
