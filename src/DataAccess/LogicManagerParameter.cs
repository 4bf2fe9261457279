/*
 * A logic manager parameter over its value cache. It is never hidden, and it counts as valued once
 * the cache holds a non-null value. Assigning Value and calling WriteValue both write at priority
 * 250. Assigning Value gives no completion callback.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A logic manager parameter over its value cache.
    /// </summary>
    [Serializable]
    public class LogicManagerParameter : ParameterBase, ILogicManagerParameter
    {
        private readonly ILogicManagerParameterValueCache _cache;
        private readonly LogicManagerDescriptor _descriptor;

        public LogicManagerParameter(ILogicManagerParameterValueCache cache, LogicManagerDescriptor descriptor)
        {
            _cache = cache;
            _descriptor = descriptor;
        }

        public LogicManagerDescriptor Descriptor { get { return _descriptor; } }
        public override ParameterName Name { get { return _descriptor.Name; } }
        public override bool IsHidden { get { return false; } }
        public override bool IsValued { get { return _cache.Value != null; } }
        protected override IParameterValueCache Cache { get { return _cache; } }

        public LogicManagerValue Value
        {
            get { return _cache.Value; }
            // The setter returns before the write is known to succeed, since no callback is
            // passed.
            set { _cache.WriteValue(value, null, 250); }
        }

        public void UpdateValue(int priority)
        {
            _cache.UpdateValue(priority);
        }

        public void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished, object writeLock)
        {
            // The cache's write has no lock parameter, so only the value, the callback and
            // priority 250 reach it.
            _cache.WriteValue(value, writeFinished, 250);
        }

        public override void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
        {
            // Copies this value into the same-named logic manager parameter of another document.
            parameterDocument.GetLogicManagerParameter(Name).WriteValue(Value, writeFinished, null);
        }
    }
}
