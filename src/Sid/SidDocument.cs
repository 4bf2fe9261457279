/*
 * Holds a SID document's descriptors in memory, sorted into five collections by kind, together
 * with its identity and settings-file flags. Callers fill it by passing descriptors to Add, which
 * picks a collection from the descriptor's runtime type. For lookup tables and structures, Add
 * also files the parameters they contain. The four untyped maps are OrderedDictionary, so they
 * enumerate in first-insertion order, while the structure map is a plain Dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// A plain in-memory SID document that its caller fills with descriptors. No SID file format
    /// is read here.
    /// </summary>
    public class SidDocument : ISidDocument
    {
        /// <summary>
        /// Keys are ParameterName objects compared by parts, so adding a name again replaces the
        /// value and keeps the entry's first position.
        /// </summary>
        private readonly OrderedDictionary _parameterDescriptors = new OrderedDictionary();
        private readonly OrderedDictionary _lookupTableDescriptors = new OrderedDictionary();
        private readonly OrderedDictionary _arrayDescriptors = new OrderedDictionary();
        private readonly OrderedDictionary _logicManagerDescriptors = new OrderedDictionary();
        private readonly Dictionary<ParameterName, StructureParameterDescriptor> _structureParameterDescriptors = new Dictionary<ParameterName, StructureParameterDescriptor>();

        public SidDocument(string specification, ApplicationIdentifier identifier, string applicationDescription)
        {
            Specification = specification;
            Identifier = identifier;
            ApplicationDescription = applicationDescription;
        }

        public string Specification { get; private set; }
        public ApplicationIdentifier Identifier { get; private set; }
        public string ApplicationDescription { get; private set; }
        public bool AllowPartialSettingsCreation { get; set; }
        public bool EnforceStrictSettingsConversion { get; set; }
        public bool SupportsGroups { get; set; }

        public IDictionary ParameterDescriptors { get { return _parameterDescriptors; } }
        public IDictionary LookupTableDescriptors { get { return _lookupTableDescriptors; } }
        public IDictionary ArrayDescriptors { get { return _arrayDescriptors; } }
        public IDictionary LogicManagerDescriptors { get { return _logicManagerDescriptors; } }
        public IDictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors { get { return _structureParameterDescriptors; } }

        /// <summary>
        /// Files a descriptor under its kind: a lookup table also files its arrays, and a structure
        /// its field descriptors.
        /// </summary>
        public void Add(IParameterDescriptor descriptor)
        {
            var parameter = descriptor as ParameterDescriptor;
            var table = descriptor as LookupTableDescriptor;
            var structure = descriptor as StructureParameterDescriptor;
            // The array check comes first, so a ParameterDescriptor whose data type is an
            // IArrayDescriptor lands only in ArrayDescriptors, never in ParameterDescriptors.
            if (parameter != null && parameter.DataTypeDescriptor is IArrayDescriptor)
            {
                _arrayDescriptors[parameter.Name] = parameter;
            }
            else if (parameter != null)
            {
                _parameterDescriptors[parameter.Name] = parameter;
            }
            else if (table != null)
            {
                _lookupTableDescriptors[table.Name] = table;
                // The table's output and index arrays are also filed under their own names, so
                // ArrayDescriptors finds them without going through the table.
                _arrayDescriptors[table.OutputArrayDescriptor.Name] = table.OutputArrayDescriptor;
                foreach (ParameterDescriptor index in table.IndexArrayDescriptors)
                {
                    _arrayDescriptors[index.Name] = index;
                }
            }
            else if (structure != null)
            {
                _structureParameterDescriptors[structure.Name] = structure;
                foreach (ParameterDescriptor field in structure.FieldParameterDescriptors)
                {
                    // Fields sit among the ordinary parameters under two-part names (structure,
                    // field); the structure itself goes only into the structure map.
                    _parameterDescriptors[field.Name] = field;
                }
            }
            else if (descriptor is LogicManagerDescriptor)
            {
                _logicManagerDescriptors[descriptor.Name] = descriptor;
            }
            else
            {
                // Any other IParameterDescriptor implementation is rejected here rather than
                // ignored.
                throw new ArgumentException("Unsupported descriptor " + descriptor.GetType());
            }
        }
    }
}
