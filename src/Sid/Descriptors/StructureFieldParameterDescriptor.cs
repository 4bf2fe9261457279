/*
 * A ParameterDescriptor for one structure field, made by StructureParameterDescriptor. Its name
 * adds the field name as a last part to the structure's name. It is read-write, has no initial
 * value or expression, and remembers the structure's name and the field's position.
 */
using System;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// One field of a structure parameter, named (structure name, field name).
    /// </summary>
    [Serializable]
    public class StructureFieldParameterDescriptor : ParameterDescriptor
    {
        private readonly ParameterName _baseParameterName;
        private readonly int _fieldIndex;

        public StructureFieldParameterDescriptor(ParameterName structureName, string fieldName, int fieldIndex,
            string communicationProperties, IDataTypeDescriptor dataType)
            : base(new ParameterName(structureName, fieldName), communicationProperties, AccessType.ReadWrite, dataType, null, null)
        {
            _baseParameterName = structureName;
            _fieldIndex = fieldIndex;
        }

        public ParameterName BaseParameterName { get { return _baseParameterName; } }

        public int FieldIndex { get { return _fieldIndex; } }
    }
}
