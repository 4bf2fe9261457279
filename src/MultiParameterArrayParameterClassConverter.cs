/*
 * Stands in for a legacy multi-parameter array during deserialization. The constructor reads the
 * descriptor and the element parameters from the serialization info. GetRealObject gives the
 * formatter an ArrayParameter in the converter's place, built over a
 * MultiParameterArrayParameterValueCache. GetObjectData writes the same two entry names.
 */
namespace Obtanix.Settings
{
    using System;
    using System.Runtime.Serialization;
    using Obtanix.DataAccess;
    using Obtanix.Sid.Descriptors;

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
            // The element parameters are stored as an IBasicParameter array under "_parameters".
            _parameters = (IBasicParameter[])info.GetValue("_parameters", typeof(IBasicParameter[]));
        }

        public ArrayParameter Parameter
        {
            // Each read builds a new cache and a new ArrayParameter, so repeated reads return
            // distinct objects.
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
}
