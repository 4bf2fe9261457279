/*
 * Holds what the basic parameter kinds share. That covers name, visibility and validity from the
 * ParameterDescriptor, a default priority for writes, and copying a value into another document.
 * Subclasses supply the value, whether it is derived, and the two prioritized writes.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Common part of the basic parameter kinds: a single value described by a ParameterDescriptor.
    /// </summary>
    [Serializable]
    public abstract class BasicParameterBase : ParameterBase, IBasicParameter
    {
        private readonly ParameterDescriptor _descriptor;

        protected BasicParameterBase(ParameterDescriptor descriptor)
        {
            _descriptor = descriptor;
        }

        /// <summary>
        /// The source of a derived parameter, which must be in the document already.
        /// </summary>
        protected static T Required<T>(T source, ParameterName name) where T : class
        {
            // A derived parameter cannot exist without its source, so construction fails here with
            // the derived parameter's name in the message.
            if (source == null)
            {
                throw new ArgumentException("The base parameter of " + name + " is not in the document.");
            }
            return source;
        }

        public ParameterDescriptor Descriptor { get { return _descriptor; } }
        public override ParameterName Name { get { return _descriptor.Name; } }
        public override bool IsHidden { get { return _descriptor.Access.IsHidden(); } }
        /// <summary>
        /// A parameter counts as valued only when both the TextValue and its string form are
        /// non-null; subclasses with a cache override this.
        /// </summary>
        public override bool IsValued { get { return TextValue != null && TextValue.AsString() != null; } }
        public abstract TextValue TextValue { get; }
        public abstract bool IsDerived { get; }

        public bool IsValidValue(TextValue value)
        {
            // Validity is decided by the descriptor's parser alone, without consulting the current
            // value.
            return _descriptor.CanParse(value);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock)
        {
            // 250 is the priority for writes that don't name one, matching ArrayParameter and
            // LogicManagerParameter.
            WriteValue(value, writeFinished, 250, writeLock);
        }

        public abstract void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock);
        public abstract void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock);

        public override void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
        {
            // Copies this value into the same-named basic parameter of the other document through
            // its three-argument write.
            parameterDocument.Parameter(Name).WriteValue(TextValue, writeFinished, null);
        }
    }
}
