using System;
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
}
