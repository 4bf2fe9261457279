/*
 * The store behind a structure parameter, holding its text, valued flag and prioritized writes.
 */
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public interface IStructureParameterValueCache : IParameterValueCache
    {
        TextValue TextValue { get; }
        bool IsValued { get; }
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority);
    }
}
