using System;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// What every value cache gives its parameter.
    /// </summary>
    public interface IParameterValueCache : IUpdateValue
    {
        event Action ValueUpdated;
        bool HasChanges { get; }
        void ClearChanges();
        void AbortWriteRequest();
    }
}
