/*
 * Describes a structure parameter and, while constructing, builds one
 * StructureFieldParameterDescriptor per field, in field order. The field list is filled only by
 * the constructor and is handed out as a sequence. SidDocument.Add files the structure in its own
 * map and files each field among the plain parameters.
 */
using System;
using System.Collections.Generic;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Describes a structure parameter; its value has one element per field. Each field is also a
    /// parameter of its own, described by a StructureFieldParameterDescriptor.
    /// </summary>
    [Serializable]
    public class StructureParameterDescriptor : IParameterDescriptor
    {
        private readonly ParameterName _name;
        private readonly string _communication;
        private readonly StructureDescriptor _dataType;
        private readonly TextValue _initialValue;
        private readonly List<ParameterDescriptor> _fieldParameterDescriptors = new List<ParameterDescriptor>();

        public StructureParameterDescriptor(string name, string communication, StructureDescriptor dataType, TextValue initialValue)
        {
            _name = new ParameterName(name);
            _communication = communication;
            _dataType = dataType;
            _initialValue = initialValue;
            int index = 0;
            foreach (string field in dataType.Fields)
            {
                // Field i gets FieldTypes[i], and its communication properties are the structure's
                // with a dot and the field name appended: "S1" and "Gain" give "S1.Gain".
                // FieldTypes needs at least as many entries as Fields, or the indexing throws.
                _fieldParameterDescriptors.Add(new StructureFieldParameterDescriptor(_name, field, index,
                    communication + "." + field, dataType.FieldTypes[index]));
                index++;
            }
        }

        public ParameterName Name { get { return _name; } }
        public string Communication { get { return _communication; } }
        public StructureDescriptor DataType { get { return _dataType; } }
        public TextValue InitialValue { get { return _initialValue; } }
        public IEnumerable<ParameterDescriptor> FieldParameterDescriptors { get { return _fieldParameterDescriptors; } }
    }
}
