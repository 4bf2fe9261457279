/*
 * A logic manager setting with a whole LogicManagerValue, a fresh read at a priority, and a write
 * with a completion callback.
 */
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public interface ILogicManagerParameter : IParameter
    {
        LogicManagerDescriptor Descriptor { get; }
        LogicManagerValue Value { get; set; }
        void UpdateValue(int priority);
        void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished, object writeLock);
    }
}
