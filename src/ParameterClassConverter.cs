/*
 * Legacy basic parameters are deserialized from their "_descriptor" and "_value" fields. Through
 * IObjectReference, GetRealObject then hands the formatter a BasicParameter in their place, whose
 * value cache holds the text of the stored value. The nested FloatValue reads a legacy float and
 * gives its text through ToString.
 */
namespace Obtanix.Settings
{
    using System;
    using System.Globalization;
    using System.Runtime.Serialization;
    using Obtanix.DataAccess;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;

    /// <summary>
    /// Reads a legacy basic parameter (Integer16Parameter, StringParameter, ...) from the fields
    /// that the current cache writes, "_descriptor" and "_value", and resolves to a BasicParameter.
    /// </summary>
    [Serializable]
    internal class ParameterClassConverter : ISerializable, IObjectReference
    {
        private readonly ParameterDescriptor _descriptor;
        private readonly object _value;

        /// <summary>
        /// The formatter calls this constructor for each legacy object, so these field names must
        /// match those the stream holds.
        /// </summary>
        protected ParameterClassConverter(SerializationInfo info, StreamingContext context)
        {
            _descriptor = (ParameterDescriptor)info.GetValue("_descriptor", typeof(ParameterDescriptor));
            _value = info.GetValue("_value", typeof(object));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_value", _value);
        }

        public object GetRealObject(StreamingContext context)
        {
            // A missing value stays null, leaving the cache unvalued instead of holding the text
            // "".
            TextValue value = _value == null ? null : new TextValue(_value.ToString());
            return new BasicParameter(new BasicParameterValueCache(_descriptor, value), _descriptor, null);
        }

        /// <summary>
        /// The value of a legacy Float32Parameter, held in its field "_value".
        /// </summary>
        [Serializable]
        internal class FloatValue : ISerializable
        {
            private readonly float _value;

            protected FloatValue(SerializationInfo info, StreamingContext context)
            {
                _value = info.GetSingle("_value");
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("_value", _value);
            }

            public override string ToString()
            {
                // "R" with the invariant culture gives text that parses back to the same float,
                // with "." as the separator whatever the user's culture.
                return _value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
    }
}
