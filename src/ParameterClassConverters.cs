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
                return _value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>
    /// Reads a legacy array parameter (Integer8ArrayParameter, Float32ArrayParameter, ...) from
    /// "_descriptor" and "_values" and resolves to an ArrayParameter.
    /// </summary>
    [Serializable]
    internal class ArrayParameterClassConverter : IArrayParameterClassConverter, ISerializable, IObjectReference
    {
        private readonly ParameterDescriptor _descriptor;
        private readonly string[] _values;

        protected ArrayParameterClassConverter(SerializationInfo info, StreamingContext context)
        {
            _descriptor = (ParameterDescriptor)info.GetValue("_descriptor", typeof(ParameterDescriptor));
            _values = (string[])info.GetValue("_values", typeof(string[]));
        }

        public ArrayParameter Parameter
        {
            get
            {
                TextValue value = new TextValue(_values, CultureInfo.InvariantCulture);
                return new ArrayParameter(new ArrayParameterValueCache(_descriptor, value), _descriptor, null);
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_values", _values);
        }

        public object GetRealObject(StreamingContext context)
        {
            return Parameter;
        }
    }

    /// <summary>
    /// Reads a legacy multi-parameter array from "_descriptor" and "_parameters" (its element
    /// parameters) and resolves to an ArrayParameter.
    /// </summary>
    [Serializable]
    internal class MultiParameterArrayParameterClassConverter : IArrayParameterClassConverter, ISerializable, IObjectReference
    {
        private readonly ParameterDescriptor _descriptor;
        private readonly IBasicParameter[] _parameters;

        protected MultiParameterArrayParameterClassConverter(SerializationInfo info, StreamingContext context)
        {
            _descriptor = (ParameterDescriptor)info.GetValue("_descriptor", typeof(ParameterDescriptor));
            _parameters = (IBasicParameter[])info.GetValue("_parameters", typeof(IBasicParameter[]));
        }

        public ArrayParameter Parameter
        {
            get { return new ArrayParameter(new MultiParameterArrayParameterValueCache(_descriptor, _parameters), _descriptor, null); }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_parameters", _parameters);
        }

        public object GetRealObject(StreamingContext context)
        {
            return Parameter;
        }
    }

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
            parameter.Value = _value;
            return parameter;
        }
    }
}
