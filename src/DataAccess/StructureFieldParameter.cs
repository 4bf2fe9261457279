/*
 * Exposes one field of a structure parameter as a derived basic parameter. Reads take the field
 * from the structure's current value. Writes rebuild the whole structure value with this field
 * replaced and pass it to the structure's own WriteValue.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// One field of its structure's value. Writing it writes the structure with that field
    /// replaced.
    /// </summary>
    [Serializable]
    public class StructureFieldParameter : BasicParameterBase
    {
        private readonly StructureParameter _structure;
        private readonly int _fieldIndex;

        public StructureFieldParameter(StructureFieldParameterDescriptor descriptor, StructureParameter baseParameter, IParameterDocument parameterDocument)
            : base(descriptor)
        {
            _structure = Required(baseParameter, descriptor.Name);
            _fieldIndex = descriptor.FieldIndex;
        }

        public override TextValue TextValue
        {
            // An unvalued structure gives null rather than being indexed.
            get { return _structure.IsValued ? _structure.TextValue[_fieldIndex] : null; }
        }

        public override bool IsDerived { get { return true; } }
        protected override IParameter Source { get { return _structure; } }

        public override void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            if (!IsValidValue(value))
            {
                throw new ArgumentException("Value could not be parsed by descriptor.");
            }
            // One slot per field of the structure's data type, with unvalued fields filled by
            // null-string TextValues. Example: with three fields, _fieldIndex 1 and value "5", the
            // array is [field 0, "5", field 2].
            var fields = new TextValue[_structure.Descriptor.DataType.Fields.Count];
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = _structure.IsValued ? _structure.TextValue[i] : new TextValue((string)null);
            }
            fields[_fieldIndex] = new TextValue(value.AsString());
            // The structure's WriteValue hands the new value, writeFinished and priority to its
            // cache, so writeFinished reports the write of the whole structure.
            _structure.WriteValue(new TextValue(fields), writeFinished, priority);
        }

        public override void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            WriteValue(value, writeFinished, priority, writeLock);
        }
    }
}
