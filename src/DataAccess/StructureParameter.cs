using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A structure parameter over its value cache; its value has one element per field.
    /// </summary>
    [Serializable]
    public class StructureParameter : ParameterBase
    {
        private readonly IStructureParameterValueCache _cache;
        private readonly StructureParameterDescriptor _descriptor;

        public StructureParameter(IStructureParameterValueCache cache, StructureParameterDescriptor descriptor)
        {
            _cache = cache;
            _descriptor = descriptor;
        }

        public StructureParameterDescriptor Descriptor { get { return _descriptor; } }
        public override ParameterName Name { get { return _descriptor.Name; } }
        public override bool IsHidden { get { return false; } }
        public override bool IsValued { get { return _cache.IsValued; } }
        public TextValue TextValue { get { return _cache.TextValue; } }
        protected override IParameterValueCache Cache { get { return _cache; } }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            _cache.WriteValue(value, writeFinished, priority);
        }

        /// <summary>
        /// Reads this structure's value fresh, then writes it into the document's structure of the
        /// same name; a read that leaves it unvalued finishes as failed.
        /// </summary>
        public override void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
        {
            StructureParameter target = parameterDocument.GetStructureParameter(Name);
            Action valueRead = null;
            valueRead = delegate
            {
                _cache.ValueUpdated -= valueRead;
                if (IsValued)
                {
                    target.WriteValue(TextValue, writeFinished, 50);
                }
                else if (writeFinished != null)
                {
                    writeFinished(false);
                }
            };
            _cache.ValueUpdated += valueRead;
            _cache.UpdateValue(50);
        }
    }
}
