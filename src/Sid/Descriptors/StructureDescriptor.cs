/*
 * Keeps two parallel arrays in which field name i has field type i. StructureParameterDescriptor
 * relies on that pairing by index when it builds one parameter per field. Fields exposes the name
 * array untyped.
 */
using System;
using System.Collections;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A structure's fields: their names and data types, in order.
    /// </summary>
    [Serializable]
    public class StructureDescriptor
    {
        private readonly string[] _fieldNames;
        private readonly IDataTypeDescriptor[] _fieldTypes;

        public StructureDescriptor(string[] fieldNames, IDataTypeDescriptor[] fieldTypes)
        {
            _fieldNames = fieldNames;
            _fieldTypes = fieldTypes;
        }

        public ICollection Fields { get { return _fieldNames; } }

        public IDataTypeDescriptor[] FieldTypes { get { return _fieldTypes; } }
    }
}
