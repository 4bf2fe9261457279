using System;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The ten fields of a logic manager (see LogicFieldEnumerator), each an IConvertible.
    /// </summary>
    [Serializable]
    public class LogicManagerValue
    {
        private readonly object[] _fields;

        /// <summary>
        /// A new value starts from the descriptor's initial fields.
        /// </summary>
        public LogicManagerValue(LogicManagerDescriptor descriptor)
        {
            _fields = descriptor.InitialFields;
        }

        /// <summary>
        /// A copy of the original with one field replaced.
        /// </summary>
        public LogicManagerValue(LogicManagerValue original, LogicManagerDescriptor descriptor, uint fieldIndex, IConvertible fieldValue)
        {
            _fields = original != null ? (object[])original._fields.Clone() : descriptor.InitialFields;
            _fields[fieldIndex] = fieldValue;
        }

        public IConvertible this[uint fieldIndex]
        {
            get { return (IConvertible)_fields[fieldIndex]; }
        }
    }
}
