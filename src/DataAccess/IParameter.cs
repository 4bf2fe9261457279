using System;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A setting of any kind.
    /// </summary>
    public interface IParameter
    {
        ParameterName Name { get; }
        bool IsHidden { get; }
        bool IsValued { get; }
        event Action<IParameter> ValueUpdated;
        void AbortWriteRequest();

        /// <summary>
        /// Writes this parameter's value into the same-named parameter of the document.
        /// </summary>
        void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished);
    }
}
