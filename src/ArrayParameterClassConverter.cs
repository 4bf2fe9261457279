/*
 * Stands in for a legacy serialized array parameter. The serialization constructor reads the
 * stored descriptor and string values. After deserialization, GetRealObject swaps this object for
 * an ArrayParameter built over a fresh value cache. GetObjectData writes the same two field names
 * back.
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
    /// Reads a legacy array parameter (Integer8ArrayParameter, Float32ArrayParameter, ...) from
    /// "_descriptor" and "_values" and resolves to an ArrayParameter.
    /// </summary>
    [Serializable]
    internal class ArrayParameterClassConverter : IArrayParameterClassConverter, ISerializable, IObjectReference
    {
        private readonly ParameterDescriptor _descriptor;
        private readonly string[] _values;

        /// <summary>
        /// The field names must match those used by GetObjectData, or a round trip loses the
        /// values.
        /// </summary>
        protected ArrayParameterClassConverter(SerializationInfo info, StreamingContext context)
        {
            _descriptor = (ParameterDescriptor)info.GetValue("_descriptor", typeof(ParameterDescriptor));
            _values = (string[])info.GetValue("_values", typeof(string[]));
        }

        public ArrayParameter Parameter
        {
            get
            {
                // The strings are read with the invariant culture, so a value such as "1.5" parses
                // the same way whatever the machine's culture is.
                TextValue value = new TextValue(_values, CultureInfo.InvariantCulture);
                // Each read builds a new cache and parameter, and they are not tied to any
                // parameter document.
                return new ArrayParameter(new ArrayParameterValueCache(_descriptor, value), _descriptor, null);
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_values", _values);
        }

        /// <summary>
        /// Through IObjectReference, the formatter puts this ArrayParameter wherever the converter
        /// was referenced.
        /// </summary>
        public object GetRealObject(StreamingContext context)
        {
            return Parameter;
        }
    }
}
