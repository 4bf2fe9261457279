/*
 * Stands in for a legacy logic manager parameter while it is deserialized. The constructor reads
 * the two named entries. The formatter then calls GetRealObject, which returns a new
 * LogicManagerParameter in its place. GetObjectData writes the same two names, so its output reads
 * back through the constructor.
 */
namespace Obtanix.Settings
{
    using System;
    using System.Runtime.Serialization;
    using Obtanix.DataAccess;
    using Obtanix.Sid;

    /// <summary>
    /// Reads a legacy logic manager parameter from "_descriptor" and "_value" and resolves to a
    /// LogicManagerParameter.
    /// </summary>
    [Serializable]
    internal class LogicManagerParameterClassConverter : ISerializable, IObjectReference
    {
        private readonly LogicManagerDescriptor _descriptor;
        private readonly LogicManagerValue _value;

        protected LogicManagerParameterClassConverter(SerializationInfo info, StreamingContext context)
        {
            _descriptor = (LogicManagerDescriptor)info.GetValue("_descriptor", typeof(LogicManagerDescriptor));
            _value = (LogicManagerValue)info.GetValue("_value", typeof(LogicManagerValue));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_value", _value);
        }

        public object GetRealObject(StreamingContext context)
        {
            var parameter = new LogicManagerParameter(new LogicManagerParameterValueCache(_descriptor), _descriptor);
            // The cache is built from the descriptor alone, so the stored value is assigned
            // afterwards through the parameter.
            parameter.Value = _value;
            return parameter;
        }
    }
}
