/*
 * A basic parameter that stores its own value in an IBasicParameterValueCache. Reads, validity and
 * both write forms pass straight to that cache. As an INumericParameter it can serve as the base
 * of a bit field.
 */
using System;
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
        /// <summary>
        /// The cache's own flag replaces the base class's check of the text.
        /// </summary>
        public override bool IsValued { get { return _cache.IsValued; } }
        /// <summary>
        /// It holds its own value, so it is never derived.
        /// </summary>
        public override bool IsDerived { get { return false; } }
        protected override IParameterValueCache Cache { get { return _cache; } }

        public override void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            // Both write forms forward the caller's priority and lock unchanged.
            _cache.WriteValue(value, writeFinished, priority, writeLock);
        }

        public override void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            _cache.WriteValue2(value, writeFinished, priority, writeLock);
        }
    }
}
