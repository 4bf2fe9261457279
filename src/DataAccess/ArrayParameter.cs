/*
 * A whole-array parameter that passes its size, text, validity and writes to an
 * IArrayParameterValueCache. Exposing that cache through Cache lets ParameterBase tie
 * ValueUpdated, change tracking and write aborts to it.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// An array parameter over its value cache.
    /// </summary>
    [Serializable]
    public class ArrayParameter : ParameterBase, IArrayParameter
    {
        private readonly IArrayParameterValueCache _cache;
        private readonly ParameterDescriptor _descriptor;

        public ArrayParameter(IArrayParameterValueCache cache, ParameterDescriptor descriptor, IParameterDocument parameterDocument)
        {
            _cache = cache;
            _descriptor = descriptor;
        }

        public ParameterDescriptor Descriptor { get { return _descriptor; } }
        public override ParameterName Name { get { return _descriptor.Name; } }
        public override bool IsHidden { get { return _descriptor.Access.IsHidden(); } }
        public override bool IsValued { get { return _cache.IsValued; } }
        public int Size { get { return _cache.Size; } }
        public TextValue TextValue { get { return _cache.TextValue; } }
        protected override IParameterValueCache Cache { get { return _cache; } }

        public void UpdateValue(int priority)
        {
            _cache.UpdateValue(priority);
        }

        public void WriteValues(uint beginIndex, TextValue[] values, WriteFinishedDelegate writeFinished, object writeLock)
        {
            // Without a priority argument, 250 is used.
            _cache.WriteValues(beginIndex, values, writeFinished, 250, writeLock);
        }

        public void WriteValues2(uint beginIndex, TextValue[] values, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            // Unlike WriteValues, the caller picks the priority here.
            _cache.WriteValues2(beginIndex, values, writeFinished, priority, writeLock);
        }

        public override void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
        {
            // Copies every element, from index 0, into the same-named array parameter of another
            // document, without a write lock.
            parameterDocument.GetArrayParameter(Name).WriteValues(0, TextValue.Elements, writeFinished, null);
        }
    }
}
