using System;
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A basic parameter over its value cache.
    /// </summary>
    [Serializable]
    public class BasicParameter : BasicParameterBase, INumericParameter
    {
        private readonly IBasicParameterValueCache _cache;

        public BasicParameter(IBasicParameterValueCache cache, ParameterDescriptor descriptor, IParameterDocument parameterDocument)
            : base(descriptor)
        {
            _cache = cache;
        }

        public override TextValue TextValue { get { return _cache.TextValue; } }
        public override bool IsValued { get { return _cache.IsValued; } }
        public override bool IsDerived { get { return false; } }
        protected override IParameterValueCache Cache { get { return _cache; } }

        public override void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            _cache.WriteValue(value, writeFinished, priority, writeLock);
        }

        public override void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            _cache.WriteValue2(value, writeFinished, priority, writeLock);
        }
    }

    /// <summary>
    /// One bit of a numeric base parameter, as a boolean. Writing it writes the base.
    /// </summary>
    [Serializable]
    public class BitFieldParameter : BasicParameterBase
    {
        private readonly INumericParameter _baseParameter;

        public BitFieldParameter(ParameterDescriptor descriptor, INumericParameter baseParameter)
            : base(descriptor)
        {
            _baseParameter = Required(baseParameter, descriptor.Name);
        }

        private long Mask
        {
            get { return 1L << ((IBitFieldDataTypeDescriptor)Descriptor.DataTypeDescriptor).Bit; }
        }

        private long BaseNumber
        {
            get { return long.Parse(_baseParameter.TextValue.AsString(), CultureInfo.InvariantCulture); }
        }

        public override TextValue TextValue
        {
            get { return _baseParameter.IsValued ? new TextValue(((BaseNumber & Mask) != 0).ToString()) : null; }
        }

        public override bool IsDerived { get { return true; } }
        protected override IParameter Source { get { return _baseParameter; } }

        private TextValue NewBaseValue(TextValue value)
        {
            if (!IsValidValue(value))
            {
                throw new ArgumentException("Value could not be parsed by descriptor.");
            }
            long number = value.AsBoolean() ? BaseNumber | Mask : BaseNumber & ~Mask;
            return new TextValue(number.ToString(CultureInfo.InvariantCulture));
        }

        public override void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            _baseParameter.WriteValue(NewBaseValue(value), writeFinished, priority, writeLock);
        }

        public override void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            _baseParameter.WriteValue2(NewBaseValue(value), writeFinished, priority, writeLock);
        }
    }

    /// <summary>
    /// A parameter computed from the parameter its ExpressionDescriptor names: its value is that
    /// parameter's value, and writing it writes that parameter.
    /// </summary>
    [Serializable]
    public class ComputedParameter : BasicParameterBase
    {
        private readonly IBasicParameter _baseParameter;

        public ComputedParameter(ParameterDescriptor descriptor, IParameterDocument parameterDocument)
            : base(descriptor)
        {
            _baseParameter = Required(parameterDocument.Parameter(descriptor.ExpressionDescriptor.ParameterName), descriptor.Name);
        }

        public override TextValue TextValue { get { return _baseParameter.TextValue; } }
        public override bool IsDerived { get { return true; } }
        protected override IParameter Source { get { return _baseParameter; } }

        public override void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            _baseParameter.WriteValue(value, writeFinished, priority, writeLock);
        }

        public override void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            _baseParameter.WriteValue2(value, writeFinished, priority, writeLock);
        }
    }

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
            var fields = new TextValue[_structure.Descriptor.DataType.Fields.Count];
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = _structure.IsValued ? _structure.TextValue[i] : new TextValue((string)null);
            }
            fields[_fieldIndex] = new TextValue(value.AsString());
            _structure.WriteValue(new TextValue(fields), writeFinished, priority);
        }

        public override void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            WriteValue(value, writeFinished, priority, writeLock);
        }
    }
}
