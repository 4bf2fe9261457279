using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Common part of the parameter kinds: ValueUpdated follows the parameter's source (its value
    /// cache, or the parameter it is derived from), and listens to it only while it has handlers
    /// of its own, so a derived parameter is told after the handlers that came to its source first.
    /// </summary>
    [Serializable]
    public abstract class ParameterBase : IParameter
    {
        [NonSerialized]
        private Action<IParameter> _valueUpdated;

        public abstract ParameterName Name { get; }
        public abstract bool IsHidden { get; }
        public abstract bool IsValued { get; }

        /// <summary>
        /// The value cache this parameter is over; a derived parameter has none.
        /// </summary>
        protected virtual IParameterValueCache Cache
        {
            get { return null; }
        }

        /// <summary>
        /// The parameter a derived parameter takes its value from.
        /// </summary>
        protected virtual IParameter Source
        {
            get { return null; }
        }

        /// <summary>
        /// Whether the value changed since ClearChanges; a derived parameter holds no value of its
        /// own, and its source tracks the change.
        /// </summary>
        public virtual bool HasChanges
        {
            get { return Cache != null && Cache.HasChanges; }
        }

        public virtual void ClearChanges()
        {
            if (Cache != null)
            {
                Cache.ClearChanges();
            }
        }

        public event Action<IParameter> ValueUpdated
        {
            add
            {
                if (_valueUpdated == null)
                {
                    Listen(true);
                }
                _valueUpdated += value;
            }
            remove
            {
                _valueUpdated -= value;
                if (_valueUpdated == null)
                {
                    Listen(false);
                }
            }
        }

        /// <summary>
        /// Starts or stops listening to the cache's or the source's update event.
        /// </summary>
        protected virtual void Listen(bool listen)
        {
            if (Cache != null && listen)
            {
                Cache.ValueUpdated += SourceUpdated;
            }
            else if (Cache != null)
            {
                Cache.ValueUpdated -= SourceUpdated;
            }
            else if (listen)
            {
                Source.ValueUpdated += SourceUpdated;
            }
            else
            {
                Source.ValueUpdated -= SourceUpdated;
            }
        }

        protected void SourceUpdated()
        {
            Action<IParameter> handlers = _valueUpdated;
            if (handlers != null)
            {
                handlers(this);
            }
        }

        protected void SourceUpdated(IParameter source)
        {
            SourceUpdated();
        }

        public virtual void AbortWriteRequest()
        {
            if (Cache != null)
            {
                Cache.AbortWriteRequest();
            }
            else
            {
                Source.AbortWriteRequest();
            }
        }

        public abstract void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished);
    }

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
            if (source == null)
            {
                throw new ArgumentException("The base parameter of " + name + " is not in the document.");
            }
            return source;
        }

        public ParameterDescriptor Descriptor { get { return _descriptor; } }
        public override ParameterName Name { get { return _descriptor.Name; } }
        public override bool IsHidden { get { return _descriptor.Access.IsHidden(); } }
        public override bool IsValued { get { return TextValue != null && TextValue.AsString() != null; } }
        public abstract TextValue TextValue { get; }
        public abstract bool IsDerived { get; }

        public bool IsValidValue(TextValue value)
        {
            return _descriptor.CanParse(value);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock)
        {
            WriteValue(value, writeFinished, 250, writeLock);
        }

        public abstract void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock);
        public abstract void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock);

        public override void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
        {
            parameterDocument.Parameter(Name).WriteValue(TextValue, writeFinished, null);
        }
    }
}
