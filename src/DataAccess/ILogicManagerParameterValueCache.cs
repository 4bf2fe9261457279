/*
 * The store behind a logic manager parameter: its value and prioritized writes.
 */
namespace Obtanix.DataAccess
{
    public interface ILogicManagerParameterValueCache : IParameterValueCache
    {
        LogicManagerValue Value { get; }
        void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished, int priority);
    }
}
