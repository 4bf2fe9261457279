namespace Obtanix.Settings
{
    using Obtanix.DataAccess;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This class serves as a factory for parameters
    /// </summary>
    public class ParameterBuilder
    {
        /// <summary>
        /// Creates the setting parameter.
        /// </summary>
        /// <param name="descriptor">The parameter descriptor.</param>
        /// <param name="paramDoc">The parameter document.</param>
        /// <param name="value">The value for this parameter.</param>
        /// <returns>
        /// The new parameter.
        /// </returns>
        public static IParameter CreateSettingParameter(ParameterDescriptor descriptor, IParameterDocument paramDoc, TextValue value)
        {
            // if it's an array...
            if (descriptor.DataTypeDescriptor is IArrayDescriptor)
            {
                // The order of these checks sets precedence. An array data type wins even when an
                // expression descriptor is present.
                return ParameterBuilder.CreateArrayParameter(descriptor, paramDoc, value);
            }

            // computed parameter...
            if (descriptor.ExpressionDescriptor != null)
            {
                // A computed parameter ignores the supplied value. This check also takes
                // precedence over the bit field, structure and basic cases.
                return new ComputedParameter(descriptor, paramDoc);
            }

            // if it's a flag, tweak some stuff
            if (descriptor.DataTypeDescriptor is IBitFieldDataTypeDescriptor)
            {
                // The base parameter is looked up in the document by name, so it must already
                // exist there. It must also be an INumericParameter, or the cast throws.
                var baseParam = (INumericParameter)paramDoc.Parameter(((IBitFieldDataTypeDescriptor)descriptor.DataTypeDescriptor).BaseParameterName);
                return new BitFieldParameter(descriptor, baseParam);
            }
            
            // if it's a structure field...
            if (descriptor is StructureFieldParameterDescriptor)
            {
                // This case tests the descriptor's own type, not its data type. The structure
                // parameter it depends on is fetched from the document.
                var fieldDescriptor = (StructureFieldParameterDescriptor)descriptor;
                var baseParam = paramDoc.GetStructureParameter(fieldDescriptor.BaseParameterName);
                return new StructureFieldParameter(fieldDescriptor, baseParam, paramDoc);
            }

            // standard parameters
            if (descriptor.DataTypeDescriptor is BooleanDescriptor
                || descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor 
                || descriptor.DataTypeDescriptor is IntegerDescriptor
                || descriptor.DataTypeDescriptor is FloatDescriptor
                || descriptor.DataTypeDescriptor is FixedRealDescriptor
                || descriptor.DataTypeDescriptor is StringDescriptor
                || descriptor.DataTypeDescriptor is WgTimeDescriptor)
            {
                return new BasicParameter(new BasicParameterValueCache(descriptor, value), descriptor, paramDoc);
            }

            // Any data type not matched above throws here, so adding a new descriptor type
            // requires a branch in this method.
            throw new ArgumentException(descriptor.DataTypeDescriptor.GetType() + " is unsupported in ParameterBuilder.CreateSettingParameter()");
        }

        /// <summary>
        /// Creates the array parameter(s). Array parameters may have multiple arrays (such as Timed Action Values).
        /// </summary>
        /// <param name="descriptor">The first array parameter (array parameters may have multiple arrays).</param>
        /// <param name="paramDoc">The parameter document.</param>
        /// <param name="value">The text value.</param>
        /// <returns>
        /// The array parameter
        /// </returns>
        public static IArrayParameter CreateArrayParameter(ParameterDescriptor descriptor, IParameterDocument paramDoc, TextValue value)
        {
            // if we already have one, fine
            var existingParameter = paramDoc.GetArrayParameter(descriptor.Name);
            // Arrays are shared by name. When one already exists it is returned as is and the
            // supplied value is ignored.
            if (existingParameter != null)
            {
                return existingParameter;
            }

            // if it's an array...
            if (descriptor.DataTypeDescriptor is ArrayDescriptor)
            {
                return new ArrayParameter(new ArrayParameterValueCache(descriptor, value), descriptor, paramDoc);
            }

            // if it's a multi-parameter array...
            if (descriptor.DataTypeDescriptor is MultiParameterArrayDescriptor)
            {
                return new ArrayParameter(new MultiParameterArrayParameterValueCache(descriptor, paramDoc, value), descriptor, paramDoc);
            }

            throw new ArgumentException(descriptor.DataTypeDescriptor.GetType() + " is unsupported in ParameterBuilder.CreateSettingArray()");
        }

        /// <summary>
        /// Creates the array parameter(s). Array parameters may have multiple arrays (such as Timed Action Values).
        /// </summary>
        /// <param name="descriptor">The first array parameter (array parameters may have multiple arrays).</param>
        /// <param name="paramDoc">The parameter document.</param>
        /// <returns>The first array parameter.</returns>
        public static IArrayParameter CreateArrayParameter(ParameterDescriptor descriptor, IParameterDocument paramDoc)
        {
            // Without an explicit value, the array starts from the descriptor's initial value.
            return ParameterBuilder.CreateArrayParameter(descriptor, paramDoc, descriptor.InitialValue);
        }

        /// <summary>
        /// Creates the lookup table parameter.
        /// </summary>
        /// <param name="tableDescriptor">The table descriptor.</param>
        /// <param name="paramDoc">The parameter document.</param>
        /// <returns>A new LookupTableParameter based on the descriptor.</returns>
        public static LookupTableParameter CreateLookupTableParameter(LookupTableDescriptor tableDescriptor, IParameterDocument paramDoc)
        {
            // The output array is created before the index arrays. Any of them that already exist
            // in the document are reused.
            IArrayParameter outputArray = ParameterBuilder.CreateArrayParameter(tableDescriptor.OutputArrayDescriptor, paramDoc);

            var indexArrays = new List<IArrayParameter>();
            foreach (ParameterDescriptor descriptor in tableDescriptor.IndexArrayDescriptors)
            {
                indexArrays.Add(CreateArrayParameter(descriptor, paramDoc));
            }

            return new LookupTableParameter(tableDescriptor, outputArray, indexArrays.ToArray());
        }

        /// <summary>
        /// Creates the lookup table parameter.
        /// </summary>
        /// <param name="tableDescriptor">The table descriptor.</param>
        /// <param name="paramDoc">The parameter document.</param>
        /// <param name="outputValue">The output value.</param>
        /// <param name="indexValues">The index values.</param>
        /// <returns>A new LookupTableParameter based on the descriptor.</returns>
        public static LookupTableParameter CreateLookupTableParameter(LookupTableDescriptor tableDescriptor, IParameterDocument paramDoc, TextValue outputValue, IList<TextValue> indexValues)
        {
            IArrayParameter outputArray = ParameterBuilder.CreateArrayParameter(tableDescriptor.OutputArrayDescriptor, paramDoc, outputValue);

            // The number of indexValues sets the number of index arrays. The value at position i
            // is paired with the index descriptor at the same position. The query is lazy and runs
            // at ToArray.
            var indexArrays = indexValues.Select((value, i) => ParameterBuilder.CreateArrayParameter(tableDescriptor.IndexArrayDescriptors[i], paramDoc, value));

            return new LookupTableParameter(tableDescriptor, outputArray, indexArrays.ToArray());
        }
    }
}
