/*
 * A derived parameter that mirrors the one its ExpressionDescriptor names. That source is looked
 * up once, in the given document, at construction. After that, reads, writes and ValueUpdated all
 * pass through to it unchanged.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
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
            // The named parameter must already be in the document; otherwise Required throws, so
            // sources have to be added before the parameters computed from them.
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
}
