using System;
using System.Linq;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// Describes a logic manager setting: ten fields (see LogicFieldEnumerator) with their initial
    /// values.
    /// </summary>
    [Serializable]
    public class LogicManagerDescriptor : IParameterDescriptor
    {
        private readonly ParameterName _name;
        private readonly string _communicationProperties;
        // object[], not IConvertible[]: Mono's BinaryFormatter can't read back an array of an
        // interface type that holds boxed numbers.
        private readonly object[] _initialFields;

        public LogicManagerDescriptor(string name, string communicationProperties, IConvertible[] initialFields)
        {
            _name = new ParameterName(name);
            _communicationProperties = communicationProperties;
            _initialFields = initialFields.Cast<object>().ToArray();
        }

        public ParameterName Name
        {
            get { return _name; }
        }

        public string CommunicationProperties
        {
            get { return _communicationProperties; }
        }

        /// <summary>
        /// A copy of the initial field values, so a new value can't change the descriptor.
        /// </summary>
        public object[] InitialFields
        {
            get { return (object[])_initialFields.Clone(); }
        }
    }
}
