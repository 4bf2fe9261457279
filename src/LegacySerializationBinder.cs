namespace Obtanix.Settings
{
    using System;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// This class is used during deserialization to convert legacy classes to their
    /// new counterparts.
    /// </summary>
    internal class LegacySerializationBinder : SerializationBinder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LegacySerializationBinder" /> class.
        /// </summary>
        public LegacySerializationBinder()
        {
        }

        /// <summary>
        /// Overridden to deserialize from either the new or old classes.
        /// </summary>
        /// <param name="assemblyName">The assembly name.</param>
        /// <param name="typeName">The type name.</param>
        /// <returns>The type that should be deserialized.</returns>
        public override Type BindToType(string assemblyName, string typeName)
        {
            // The IArrayDescriptor has been changed to ParameterDescriptor.
            if (assemblyName.StartsWith("Sid, Version=1.0.45.0"))
            {
                // Only names from assemblies starting with this Sid prefix are remapped here. The
                // same type names from any other assembly fall through to the final lookup. The
                // matches use exact, case-sensitive Equals.
                if (typeName.Equals("Obtanix.Sid.Descriptors.IArrayDescriptor"))
                {
                    return typeof(Sid.Descriptors.ParameterDescriptor);
                }

                if (typeName.Equals("Obtanix.Sid.Descriptors.ArrayDescriptor"))
                {
                    return typeof(Sid.Descriptors.ParameterDescriptor);
                }

                if (typeName.Equals("Obtanix.Sid.Descriptors.MultiParameterArrayDescriptor"))
                {
                    return typeof(Sid.Descriptors.ParameterDescriptor);
                }
            }

            // The enumeration AccessType is now at the Obtanix.Sid level
            if (typeName.Equals("Obtanix.Sid.Descriptors.ParameterDescriptor+AccessType"))
            {
                // A nested type's name uses '+' between the outer and inner class. This match
                // applies whatever assembly the stream names.
                return typeof(Sid.AccessType);
            }

            // BitParameter has been changed to BitFieldParameter
            if (typeName.Equals("Obtanix.DataAccess.BitParameter"))
            {
                return typeof(DataAccess.BitFieldParameter);
            }

            // BitDescriptor has been changed to BitFieldBooleanDescriptor
            if (typeName.Equals("Obtanix.Sid.Descriptors.BitDescriptor"))
            {
                return typeof(Sid.Descriptors.BitFieldBooleanDescriptor);
            }

            // all the parameter classes
            if (typeName.Equals("Obtanix.Settings.Parameter.Integer8Parameter")
                || typeName.Equals("Obtanix.Settings.Parameter.Integer16Parameter")
                || typeName.Equals("Obtanix.Settings.Parameter.Integer32Parameter")
                || typeName.Equals("Obtanix.Settings.Parameter.UInteger8Parameter")
                || typeName.Equals("Obtanix.Settings.Parameter.UInteger16Parameter")
                || typeName.Equals("Obtanix.Settings.Parameter.UInteger32Parameter")
                || typeName.Equals("Obtanix.Settings.Parameter.BooleanParameter")
                || typeName.Equals("Obtanix.Settings.Parameter.EnumeratedIntegerParameter")
                || typeName.Equals("Obtanix.Settings.Parameter.Fixed16x16Parameter")
                || typeName.Equals("Obtanix.Settings.Parameter.Float32Parameter")
                || typeName.Equals("Obtanix.Settings.Parameter.StringParameter"))
            {
                // All of these old classes bind to one converter type, which must therefore be
                // able to read the serialized fields of every one of them.
                return typeof(ParameterClassConverter);
            }

            // nested class FloatValue in Parameter.Float32Parameter
            if (typeName.Equals("Obtanix.Settings.Parameter.Float32Parameter+FloatValue"))
            {
                // The nested value type needs its own entry, because the outer class mapping above
                // does not cover names with the '+' suffix.
                return typeof(ParameterClassConverter.FloatValue);
            }

            // all the array parameter classes
            if (typeName.Equals("Obtanix.Settings.Parameter.Integer8ArrayParameter")
                || typeName.Equals("Obtanix.Settings.Parameter.Integer16ArrayParameter")
                || typeName.Equals("Obtanix.Settings.Parameter.Integer32ArrayParameter")
                || typeName.Equals("Obtanix.Settings.Parameter.UInteger8ArrayParameter")
                || typeName.Equals("Obtanix.Settings.Parameter.UInteger16ArrayParameter")
                || typeName.Equals("Obtanix.Settings.Parameter.UInteger32ArrayParameter")
                || typeName.Equals("Obtanix.Settings.Parameter.Float32ArrayParameter"))
            {
                return typeof(ArrayParameterClassConverter);
            }

            // MultiParameterArrayParameter
            if (typeName.Equals("Obtanix.Settings.Parameter.MultiParameterArrayParameter"))
            {
                return typeof(MultiParameterArrayParameterClassConverter);
            }

            // LookupTableParameter
            if (typeName.Equals("Obtanix.Settings.Parameter.LookupTableParameter"))
            {
                // Unlike the neighbouring entries, this one binds straight to the current data
                // access type rather than to a converter.
                return typeof(DataAccess.LookupTableParameter);
            }

            // LogicManager parameters
            if (typeName.Equals("Obtanix.Settings.Parameter.LogicManagerParameter"))
            {
                return typeof(LogicManagerParameterClassConverter);
            }

            // Any name not mapped above resolves by its assembly-qualified name. Type.GetType
            // returns null when the type cannot be loaded.
            return Type.GetType(typeName + "," + assemblyName);
        }
    }
}
